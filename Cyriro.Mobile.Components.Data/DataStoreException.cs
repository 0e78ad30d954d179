/*
 * Exception for data-store failures. It can wrap the underlying exception that caused the failure.
 */
using System;

namespace Cyriro.Mobile.Components.Data
{
    public class DataStoreException : Exception
    {
        public DataStoreException(string message) : base(message)
        {
        }

        public DataStoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
