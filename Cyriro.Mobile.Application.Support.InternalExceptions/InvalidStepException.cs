/*
 * Exception type with the usual three constructors (none, message, message plus inner exception),
 * each passed straight to Exception.
 */
using System;

namespace Cyriro.Mobile.Application.Support.InternalExceptions
{
    public class InvalidStepException : Exception
    {
        public InvalidStepException() : base() { }

        public InvalidStepException(string message) : base(message) { }

        public InvalidStepException(string message, Exception innerException) : base(message, innerException) { }
    }
}
