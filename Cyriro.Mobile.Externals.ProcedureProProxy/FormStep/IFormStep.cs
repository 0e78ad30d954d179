/*
 * Contract for a form step that groups child steps and is flagged when it loops.
 */
using System.Collections.Generic;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep
{
    public interface IFormStep : IStepBase
    {
        bool IsLoopStep { get; }
        IEnumerable<IStepBase> ChildSteps { get; }
    }
}
