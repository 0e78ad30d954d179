using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpNumericParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.NumericParameter;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric
{
}
