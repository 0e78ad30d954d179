/*
 * Builds a procedure proxy by loading a procedure from the given stream and wrapping it, so
 * callers get an IProcedure rather than the editor's own procedure type.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System.IO;

namespace Cyriro.Mobile.Externals.ProcedureProProxy
{
    public class ProcedureFactory : IProcedureFactory
    {
        public IProcedure CreateProcedure(Stream stream)
        {
            return new ProcedureProxy(Procedure.LoadProcedure(stream));
        }
    }
}
