/*
 * Exception that carries only a message, passed straight to the base Exception.
 */
using System;

namespace Cyriro.Mobile.Application.Support.InternalExceptions
{
    public class CapabilityNotRegisteredException : Exception
    {
        public CapabilityNotRegisteredException(string message)
            : base(message)
        { }
    }
}
