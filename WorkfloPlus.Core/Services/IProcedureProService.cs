using Cyriro.Mobile.Externals.ProcedureProProxy;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Loads procedure files that have been saved on the device.
    /// </summary>
    public interface IProcedureProService
    {
        /// <summary>
        /// Helper method to load a .kpc file that is pulled from the storage
        /// </summary>
        /// <param name="jobFileLocation">exact location of the file to load e.g. /storage/emulated/0/Android/data/com/som.workfloplus.android/files/sample.kpc</param>
        /// <returns>the ProcedureProProxy.IProcedure that we are reading the data from, if failed to load will be null</returns>
        IProcedure LoadProcedure(string jobFileLocation);
    }
}
