/*
 * Exception type for disk errors, with the three standard Exception constructors.
 */
using System;

namespace SuperRAID.Device
{
	public class DiskException : Exception
	{
		public DiskException() : base() {}
		public DiskException(string message) : base(message) {}
		public DiskException(string message, Exception innerException)
			: base(message, innerException) {}
	}
}
