/*
 * Tests plain and nullable Guids against Guid.Empty.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Extensions
{
    public static class GuidExtensions
    {
        public static bool IsEmpty(this Guid guid)
        {
            return guid == Guid.Empty;
        }

        public static bool IsNullOrEmpty(this Guid? guid)
        {
            // Null and Guid.Empty both count as empty, and HasValue is checked first so Value
            // never throws.
            return !guid.HasValue || guid.Value.IsEmpty();
        }
    }
}
