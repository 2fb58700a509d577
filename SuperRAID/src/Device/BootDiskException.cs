/*
 * Exception type with the three usual constructors, each passing message and inner exception on to
 * System.Exception; it adds no members of its own.
 */
using System;

namespace SuperRAID.Device
{
    public class BootDiskException : System.Exception
    {
        
       public BootDiskException()
        {
        }

        public BootDiskException(string message) : base(message)
        {
            
        }

        public BootDiskException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
