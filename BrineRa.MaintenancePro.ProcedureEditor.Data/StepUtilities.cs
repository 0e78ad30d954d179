using System;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public static class StepUtilities
    {
        private const string DefaultConnectionType = "";

        /// <summary>
        /// The step reached through the named connection. The default path enters a non-report
        /// group at its start step and leaves a group at its terminate step; it returns null at
        /// the end. A missing named connection throws.
        /// </summary>
        public static IProcedureStep FollowConnection(IProcedureStep step, string connectionType)
        {
            if (step == null) throw new ArgumentNullException(nameof(step));
            connectionType = connectionType ?? DefaultConnectionType;

            if (connectionType == DefaultConnectionType && step is GroupStep group && !group.IsReport)
            {
                var start = group.ChildSteps.OfType<IStartStep>().FirstOrDefault();
                if (start != null) return start;
            }

            if (step is TerminateGroupStep terminate)
            {
                return terminate.Parent == null ? null : FollowOwnConnection(terminate.Parent, connectionType);
            }

            return FollowOwnConnection(step, connectionType);
        }

        /// <summary>
        /// True when no connection of the step leads anywhere.
        /// </summary>
        public static bool IsEndOfProcedure(IProcedureStep step)
        {
            var connections = ((IConnectionList)step).ConnectionList;
            return connections.All(x => x.Target == null) && FollowConnection(step, DefaultConnectionType) == null;
        }

        private static IProcedureStep FollowOwnConnection(IProcedureStep step, string connectionType)
        {
            var connection = ((IConnectionList)step).ConnectionList.FirstOrDefault(x => x.ConnectionType == connectionType);
            if (connection == null)
            {
                if (connectionType == DefaultConnectionType) return null;
                throw new InvalidOperationException($"Step {step.ID} has no '{connectionType}' connection.");
            }

            return connection.Target;
        }
    }
}
