using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.Mobile.Externals.ProcedureProProxy.ExternalLocalizationStrings;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpSelectionParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.SelectionParameter;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection
{
}
