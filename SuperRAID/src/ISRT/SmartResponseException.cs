/*
 * Exception type with the three usual constructors, each forwarding message and inner exception to
 * System.Exception, and no other members.
 */
using System;

namespace SuperRAID.ISRT
{
    public class SmartResponseException : System.Exception
    {
        public SmartResponseException()
        {
        }

        public SmartResponseException(string message) : base(message)
        {
            
        }

        public SmartResponseException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
