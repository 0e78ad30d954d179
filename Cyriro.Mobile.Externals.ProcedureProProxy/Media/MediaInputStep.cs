using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpInputStep = BrineRa.MaintenancePro.ProcedureEditor.Data.InputStep;
using PpMediaParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.MediaParameter;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Media
{
}
