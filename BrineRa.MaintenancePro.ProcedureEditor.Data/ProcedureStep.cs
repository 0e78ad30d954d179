using System;
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// Common part of every step: id, texts, outgoing connections and the group that holds it.
    /// </summary>
    public abstract class ProcedureStep : IProcedureStep, IConnectionList
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public IList<Connection> ConnectionList { get; } = new List<Connection>();
        public GroupStep Parent { get; internal set; }
    }

    /// <summary>
    /// A step the person sees on its own (confirm, decision, input).
    /// </summary>
    public abstract class BaseStep : ProcedureStep
    {
        public string StepID => ID.ToString();
        public string Tag { get; set; }
        public IEnumerable<string> Assets { get; set; } = new List<string>();
    }

    public class ConfirmStep : BaseStep
    {
        public bool IsApprovalStep { get; set; }
        public string ApprovalRecipients { get; set; }
    }

    public class DecisionStep : BaseStep
    {
    }

    public class StartStep : ProcedureStep, IStartStep
    {
    }

    public class TerminateGroupStep : ProcedureStep
    {
    }
}
