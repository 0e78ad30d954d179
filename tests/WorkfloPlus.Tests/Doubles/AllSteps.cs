/*
 * Loads the all-steps procedure from the test output's Data folder and maps small numbers to its
 * step ids; for example, Id(5) gives a GUID whose last group is 000000000005.
 */
using System;
using System.Globalization;
using System.IO;
using Cyriro.Mobile.Externals.ProcedureProProxy;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>Data/Procedures/all-steps.kpc, whose steps are numbered 00000000-0000-0000-0000-0000000000NN.</summary>
    public static class AllSteps
    {
        public static Guid Id(int n) => Guid.Parse($"00000000-0000-0000-0000-{n:D12}");

        public static IProcedure Load()
        {
            // Sets the invariant culture for the current thread before the procedure file is
            // parsed.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            using var stream = File.OpenRead(FakeServer.Procedure("all-steps.kpc"));
            return new ProcedureFactory().CreateProcedure(stream);
        }
    }
}
