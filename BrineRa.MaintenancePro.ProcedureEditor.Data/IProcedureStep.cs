using System;
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public interface IProcedureStep
    {
        Guid ID { get; }
        string Title { get; }
        string Description { get; }
        string Note { get; }
    }

    public interface IConnectionList
    {
        IList<Connection> ConnectionList { get; }
    }

    public interface IStartStep : IProcedureStep
    {
    }

    /// <summary>
    /// A named way out of a step ("" is the default path). A null Target ends the procedure.
    /// </summary>
    public class Connection
    {
        public string ConnectionType { get; set; } = string.Empty;
        public Guid? TargetId { get; set; }
        public IProcedureStep Target { get; internal set; }
    }
}
