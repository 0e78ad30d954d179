/*
 * Shows a decision step's outgoing connections as buttons and records the connection behind the
 * chosen button as the step value before asking the listener to advance. For yes/no decisions,
 * optionally with an unnamed third branch, it builds a map from localized labels to the original
 * connection values in the order yes, no, other. In any other list with an unnamed connection,
 * only that connection is relabelled with a localized none label. Without either case the step's
 * own list is shown and the chosen text is stored unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class DecisionStepViewModel : BaseStepViewModel
    {
        private const string YesConnection = "yes";
        private const string NoConnection = "no";
        private readonly IDecisionStep _decisionStep;
        private readonly INextStepListener _nextStepListener;
        /// <summary>
        /// Maps the label shown to the user to the connection value that is stored; it stays null
        /// when the step's list is shown as is.
        /// </summary>
        private IDictionary<string, string> _overriddenConnectionTypeList;

        /// <summary>
        /// While the map is null this returns the step's own list, which is what
        /// SetupConnectionTypeList tests against.
        /// </summary>
        public IList<string> ConnectionTypeList => _overriddenConnectionTypeList?.Keys.ToList() ?? this._decisionStep.ConnectionTypeList;

        public override string AnalyticsStepName => "DecisionStep";

        public DecisionStepViewModel(IDecisionStep decisionStep, INextStepListener nextStepListener, JobInstanceStepModel jobInstanceStepModel)
            : base(decisionStep, jobInstanceStepModel)
        {
            this._decisionStep = decisionStep;
            this._nextStepListener = nextStepListener;

            SetupConnectionTypeList();
        }

        public async Task DecisionSelected(string decision)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // When a map exists, decision must be one of its labels; the stored value is the
                // original connection, such as "" for the other branch.
                decision = _overriddenConnectionTypeList == null ? decision : _overriddenConnectionTypeList[decision];

                Values = new[] { decision };

                await this._nextStepListener.GoToNextStepWhenNotInFormAsync(false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void SetupConnectionTypeList()
        {
            // The yes and no tests ignore case, so a list of "No" and "YES" also matches.
            if (ConnectionTypeList.Count == 2 && ConnectionTypeList.Any(x => x.ToLowerInvariant() == YesConnection) && ConnectionTypeList.Any(x => x.ToLowerInvariant() == NoConnection))
            {
                ReorderConnectionTypeList(false);
                return;
            }

            // Matches the yes and no pair plus one unnamed connection, which is shown under the
            // localized other label.
            if (ConnectionTypeList.Count == 3 && ConnectionTypeList.Any(x => x.ToLowerInvariant() == YesConnection) && ConnectionTypeList.Any(x => x.ToLowerInvariant() == NoConnection) && ConnectionTypeList.Any(x => x == string.Empty))
            {
                ReorderConnectionTypeList(true);
                return;
            }

            if (ConnectionTypeList.Any(x => x == string.Empty))
            {
                _overriddenConnectionTypeList = new Dictionary<string, string>();

                foreach (var connection in this._decisionStep.ConnectionTypeList)
                    _overriddenConnectionTypeList.Add(connection == string.Empty ? InJob.NoneConnection : connection, connection);
            }
        }

        private void ReorderConnectionTypeList(bool includeOther)
        {
            // The initializer reads ConnectionTypeList before the new map is assigned, so it still
            // looks up the step's original values, with their original casing.
            _overriddenConnectionTypeList = new Dictionary<string, string>
            {
                { InJob.YesConnection, ConnectionTypeList.FirstOrDefault(x => x.ToLowerInvariant() == YesConnection) },
                { InJob.NoConnection, ConnectionTypeList.FirstOrDefault(x => x.ToLowerInvariant() == NoConnection) }
            };

            if (includeOther)
                _overriddenConnectionTypeList.Add(InJob.OtherConnection, string.Empty);
        }
    }
}
