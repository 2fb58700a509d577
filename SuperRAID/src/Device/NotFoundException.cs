/*
 * Exception for a lookup that finds nothing, with the three usual constructors passing the message
 * and inner exception on to Exception.
 */
using System;

namespace SuperRAID.Device
{
    public class NotFoundException : Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
        public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
