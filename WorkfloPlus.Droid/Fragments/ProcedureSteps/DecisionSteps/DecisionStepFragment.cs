/*
 * Hosts a decision step: the fragment inflates its layout and fills a vertical RecyclerView with a
 * DecisionAdapter built over the view model's connection types. Each DecisionViewHolder forwards
 * its button's taps to that adapter's ItemClicked.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.DecisionSteps
{
    public class DecisionStepFragment : BaseStepFragment<DecisionStepViewModel>
    {
        private DecisionAdapter _listAdapter;
        private RecyclerView _decisionList;
      
        public DecisionStepFragment(DecisionStepViewModel decisionStepViewModel) : base(decisionStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.decision_fragment, container, false);
            _decisionList = rootView.FindViewById<RecyclerView>(Resource.Id.decisionList);

            SetLayout();

            return rootView;
        }

        /// <summary>
        /// Overridden with an empty body, so this step applies no extra colours of its own.
        /// </summary>
        protected override void SetColors()
        {
        }

        private void SetLayout()
        {
            // Copied into a list because the adapter looks labels up by position.
            var connectionList = ViewModel.ConnectionTypeList.ToList();
            var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            _decisionList.SetLayoutManager(layoutManager);

            // Tells the RecyclerView that changes in adapter content do not change its own size.
            _decisionList.HasFixedSize = true;

            _listAdapter = new DecisionAdapter(Activity, ViewModel, connectionList);
            _decisionList.SetAdapter(_listAdapter);
        }
    }

    public class DecisionViewHolder : RecyclerView.ViewHolder
    {
        private readonly DecisionAdapter _adapter;

        public int ItemPosition { get; set; }
        public Button ButtonDecisionOption { get; private set; }

        public DecisionViewHolder(DecisionAdapter adapter, View itemView) : base(itemView)
        {
            _adapter = adapter;
            ButtonDecisionOption = itemView.FindViewById<Button>(Resource.Id.buttonItemSelection);
            // Subscribed once per holder, so a reused holder keeps a single handler and only its
            // label and position change on rebind.
            ButtonDecisionOption.Click += ItemView_Click;
        }

        public void SetButtonName(string decisionText)
        {
            ButtonDecisionOption.Text = decisionText;
        }

        /// <summary>
        /// This is async void because it is an event handler. It awaits the adapter's handling,
        /// which reads this holder's current button text.
        /// </summary>
        private async void ItemView_Click(object sender, System.EventArgs e)
        {
            await _adapter.ItemClicked(this);
        }
    }
}
