/*
 * Exception raised by RapidStart when the volume number or target disk needed for a diskpart
 * script cannot be found.
 */
using System;


namespace SuperRAID.IRST
{
	public class RapidStartException : Exception
	{
		public RapidStartException()
		{
		}

		public RapidStartException(string message)
			: base(message)
		{
		}

		public RapidStartException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
