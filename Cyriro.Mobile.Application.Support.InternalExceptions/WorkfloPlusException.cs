/*
 * Exception type with the parameterless, message, and message-plus-inner-exception constructors,
 * each handing its arguments straight to Exception.
 */
using System;

namespace Cyriro.Mobile.Application.Support.InternalExceptions
{
    public class WorkfloPlusException : Exception
    {
        public WorkfloPlusException() : base() { }

        public WorkfloPlusException(string message) : base(message) { }

        public WorkfloPlusException(string message, Exception innerException) : base(message, innerException) { }
    }
}
