/*
 * Exception that Singleton<T> raises when T has no usable non-public parameterless constructor;
 * its three constructors pass their arguments straight to System.Exception.
 */
using System;

namespace SuperRAID.Common
{
    /// <summary>
    /// Singltonクラス例外
    /// </summary>
    public class SingletonException : System.Exception
    {
        public SingletonException() :base()
        {
        }

        public SingletonException(string message) : base(message)
        {
        }

        public SingletonException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

}
