using System;

namespace Cyriro.Mobile.Application.Support.Error.Exception
{
    /// <summary>
    /// Provides guard clause methods for validating parameters and throwing exceptions if they don't satisfy conditions.
    /// </summary>
    public static class Throw
    {
        private const string NullExceptionMessage = "Parameter '{0}' cannot be null.";
        private const string NullOrEmptyExceptionMessage = "Parameter '{0}' cannot be null or empty.";
        /// <summary>
        /// The description fills {1} after the parameter name, e.g. "Parameter 'count' failed
        /// condition check - must be positive."
        /// </summary>
        private const string IfConditionTrueExceptionMessage = "Parameter '{0}' failed condition check - {1}.";

        /// <summary>
        /// Throw exception if parameter is null.
        /// </summary>
        /// <param name="parameter"> The parameter to validate.</param>
        /// <param name="parameterName"> The parameter name.</param>
        public static void IfNull(object parameter, string parameterName)
        {
            if (parameter == null)
            {
                // Null raises ArgumentException rather than ArgumentNullException, so callers
                // catching the latter will not see it.
                throw new ArgumentException(string.Format(NullExceptionMessage, parameterName));
            }
        }

        /// <summary>
        /// Throw exception if parameter is null or empty.
        /// </summary>
        /// <param name="parameter"> The parameter to validate.</param>
        /// <param name="parameterName"> The parameter name.</param>
        public static void IfNullOrEmpty(string parameter, string parameterName)
        {
            // IsNullOrWhiteSpace also rejects strings made only of spaces, tabs or line breaks, so
            // "  " fails here even though it is not empty.
            if (string.IsNullOrWhiteSpace(parameter))
            {
                throw new ArgumentException(string.Format(NullOrEmptyExceptionMessage, parameterName));
            }
        }

        /// <summary>
        /// Throw exception if parameter is null or empty.
        /// </summary>
        /// <param name="parameter"> The parameter to validate.</param>
        /// <param name="parameterName"> The parameter name.</param>
        public static void IfNullOrEmptyGuid(Guid? parameter, string parameterName)
        {
            // A null Guid? and Guid.Empty are both rejected and share the null-or-empty message,
            // so callers cannot tell which case occurred.
            if (!parameter.HasValue || parameter.Value == Guid.Empty)
            {
                throw new ArgumentException(string.Format(NullOrEmptyExceptionMessage, parameterName));
            }
        }

        /// <summary>
        /// Throw exception if condition is true.
        /// </summary>
        /// <param name="condition"> The condition to check for.</param>
        /// <param name="parameterName"> The parameter name.</param>
        /// <param name="errorDescription">The error description.</param>
        public static void IfConditionTrue(bool condition, string parameterName, string errorDescription)
        {
            // The condition describes the failure, not the requirement: pass true when the value
            // is invalid.
            if (condition)
            {
                throw new ArgumentException(string.Format(IfConditionTrueExceptionMessage, parameterName, errorDescription));
            }
        }
    }
}
