using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.SelectionFrom
{
}
