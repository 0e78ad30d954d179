using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Loop
{
}
