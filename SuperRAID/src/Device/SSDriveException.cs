using System;

namespace SuperRAID.Device
{
	/// <summary>
	/// Raised for a failed operation on the system's SSDs.
	/// </summary>
	public class SSDriveException : Exception
	{
		public SSDriveException() : base() {}
		public SSDriveException(string message) : base(message) {}
		public SSDriveException(string message, Exception innerException)
			: base(message, innerException) {}
	}
}
