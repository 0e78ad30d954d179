/*
 * Holds a validation outcome that cannot change afterwards. Success is true exactly when Errors is
 * empty, and a null error list counts as no errors.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public class ValidationResult
    {
        public ValidationResult(IEnumerable<string> errors)
        {
            Errors = errors?.ToArray() ?? new string[0];
        }

        public bool Success => Errors.Length == 0;
        public string[] Errors { get; }
    }
}
