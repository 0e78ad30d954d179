/*
 * Contract for handing an unhandled exception to a logger.
 */
using System;

namespace WorkfloPlus.Core
{
    public interface IUnhandledExceptionLogger
    {
        void LogException(Exception exception);
    }
}
