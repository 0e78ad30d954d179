using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpTextParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.TextParameter;
using PpTextLimitType = BrineRa.MaintenancePro.ProcedureEditor.Data.TextParameter.LimitType;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput
{
}
