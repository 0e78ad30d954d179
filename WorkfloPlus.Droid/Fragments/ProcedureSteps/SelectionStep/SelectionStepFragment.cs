/*
 * Runs a multi-select step with two lists built from one adapter type: the predefined options from
 * SelectionItemList, and custom entries, meaning values in Values that are not predefined. Both
 * adapters share one selected-value list, so a tap in either one toggles that shared list, and
 * ConfirmSelection writes all of it back to Values. Tapping the "select other" row opens a text
 * dialog whose confirmed text goes to AddSelection, after which both adapters are rebuilt.
 * SelectionStepItemViewHolder draws each option button in the loop or non-loop style and routes
 * taps back to its adapter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.SelectionList;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Activities;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.SelectionStep
{
    public class SelectionStepFragment : BaseStepFragment<SelectionStepViewModel>, ISelectionListener
    {
        private SelectionStepItemAdapter _selectionlistAdapter;
        private SelectionStepItemAdapter _customSelectionlistAdapter;
        private TextView _labelTapToSelectCustomOption;
        private ImageView _imageNewSelection;
        private RecyclerView _selectionList;
        private RecyclerView _customSelectionList;
        private RelativeLayout _layoutTapToSelectOptions;
        private View _separatorView;

        private AlertDialog _alertInputDialog;
        private Button _buttonDialogPositive;
        private EditText _inputTextCustomSelectionName;
        
        public SelectionStepFragment(SelectionStepViewModel selectionStepViewModel) : base(selectionStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.selection_fragment, container, false);
            _labelTapToSelectCustomOption = rootView.FindViewById<TextView>(Resource.Id.labelTapToSelectCustomOption);
            _imageNewSelection = rootView.FindViewById<ImageView>(Resource.Id.imageNewSelection);
            _selectionList = rootView.FindViewById<RecyclerView>(Resource.Id.selectionList);
            _customSelectionList = rootView.FindViewById<RecyclerView>(Resource.Id.customSelectionList);
            _layoutTapToSelectOptions = rootView.FindViewById<RelativeLayout>(Resource.Id.layoutTapToSelectOptions);
            _separatorView = rootView.FindViewById<View>(Resource.Id.separatorView);

            SetText();
            SetLayout();
            SetVisibility();

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subscribed in OnStart and removed in OnStop, so the tap handler is attached once per
            // visible period and is not stacked across restarts.
            _layoutTapToSelectOptions.Click += TapToSelectCustomOption_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _layoutTapToSelectOptions.Click -= TapToSelectCustomOption_Click;
        }

        public void ConfirmSelection(System.Collections.Generic.IList<string> selections)
        {
            // Receives the shared list holding both predefined and custom picks. Values is
            // therefore replaced by an array of everything selected, in the order it was loaded
            // and then tapped.
            ViewModel.Values = selections.ToArray();
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive while the activity is finishing, the fragment is being removed
            // or the fragment is hidden are dropped, so no view is restyled at those times.
            if (Activity.IsFinishing || IsRemoving || !IsVisible)
            {
                return;
            }

            if (e.PropertyName == nameof(ViewModel.ValidationFailed))
            {
                // A failed check gives the custom-option row the warning background. A passing
                // check restores the normal loop or non-loop look through SetColors.
                if (ViewModel.ValidationFailed)
                {
                    _layoutTapToSelectOptions.SetBackgroundResource(Resource.Drawable.custom_selection_warning_background);
                }
                else if(!ViewModel.ValidationFailed)
                {
                    SetColors();
                }
            }
        }

        protected override void SetColors()
        {
            // Only the new-selection image tint and the custom-option row background change here;
            // the list buttons are styled by their holders.
            if (InJobActivity.IsLoopStep)
            {
                _imageNewSelection.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.media_step_loop));
                _layoutTapToSelectOptions.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.selection_button_background_loop);
            }
            else
            {
                _imageNewSelection.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.media_step_not_loop));
                _layoutTapToSelectOptions.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.selection_button_background_not_loop);
            }
        }

        private void SetText()
        {
            _labelTapToSelectCustomOption.Text = SelectionList.SelectOther;
        }

        private void SetLayout()
        {
            var predefinedSelectionlistLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            _selectionList.SetLayoutManager(predefinedSelectionlistLayoutManager);

            // Both adapters take the loop flag when they are created. Because SetLayout builds
            // fresh adapters on each call, a rebuild picks up the flag's current value.
            _selectionlistAdapter = new SelectionStepItemAdapter(Activity, this, InJobActivity.IsLoopStep);
            _selectionList.SetAdapter(_selectionlistAdapter);

            var customSelectionlistLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            _customSelectionList.SetLayoutManager(customSelectionlistLayoutManager);

            _customSelectionlistAdapter = new SelectionStepItemAdapter(Activity, this, InJobActivity.IsLoopStep);
            _customSelectionList.SetAdapter(_customSelectionlistAdapter);

            SetListSources();
        }

        private void SetListSources()
        {
            // ToList makes a new list that both adapters then share and edit, so taps change this
            // copy and reach Values only through ConfirmSelection.
            var selectedItems = ViewModel.Values.ToList();
            _selectionlistAdapter.SetItems(ViewModel.SelectionItemList, selectedItems);

            // Custom entries are the values missing from the predefined list. For example,
            // SelectionItemList {A, B} with Values {B, X} gives predefined rows A and B with B
            // selected, and one custom row X, also selected.
            var customSelections = ViewModel.Values.Where(x => !(ViewModel.SelectionItemList.Contains(x))).ToList();
            _customSelectionlistAdapter.SetItems(customSelections, selectedItems);
        }

        private void SetVisibility()
        {
            // When custom values are not allowed, the custom-option row, the separator and the
            // custom list are all hidden.
            if (!ViewModel.AllowCustomValue)
            {
                _layoutTapToSelectOptions.Visibility = ViewStates.Gone;
                _separatorView.Visibility = ViewStates.Gone;
                _customSelectionList.Visibility = ViewStates.Gone;
            }

            // With no predefined options, the predefined list and the separator are hidden,
            // leaving only the custom part.
            if (!ViewModel.SelectionItemList.Any())
            {
                _selectionList.Visibility = ViewStates.Gone;
                _separatorView.Visibility = ViewStates.Gone;
            }
        }

        private void TapToSelectCustomOption_Click(object sender, EventArgs e)
        {
            ShowCustomSelectionDialog();
        }

        private void ShowCustomSelectionDialog()
        {
            // A dialog already on screen is left alone, so repeated taps do not stack dialogs.
            if (_alertInputDialog != null && _alertInputDialog.IsShowing)
            {
                return;
            }

            // The builder is disposed once the dialog is created. The dialog itself stays in a
            // field for the showing check and the button lookup.
            using (var alertDialogBuilder = new AlertDialog.Builder(Activity))
            {
                alertDialogBuilder.SetTitle(SelectionList.SelectOther);
                alertDialogBuilder.SetMessage(SelectionList.SelectOtherMessage);

                var dialogView = LayoutInflater.Inflate(Resource.Layout.custom_selection_input_dialog_layout, null);
                _inputTextCustomSelectionName = dialogView.FindViewById<EditText>(Resource.Id.inputTextCustomSelectionName);
                // Each dialog gets a freshly inflated input view, so this handler is attached to a
                // new EditText every time.
                _inputTextCustomSelectionName.AfterTextChanged += InputTextCustomSelectionText_AfterTextChanged;

                _inputTextCustomSelectionName.Hint = SelectionList.SelectOtherHint;

                alertDialogBuilder.SetView(dialogView);
                alertDialogBuilder.SetOnItemSelectedListener(null);
                // The confirmed text goes to SetCustomSelection; Cancel only closes the dialog.
                alertDialogBuilder.SetPositiveButton(GenericStrings.Ok, async (sender, e) =>
                {
                    SetCustomSelection(_inputTextCustomSelectionName.Text);
                });
                alertDialogBuilder.SetNegativeButton(GenericStrings.Cancel, (sender, e) => { });

                _alertInputDialog = alertDialogBuilder.Create();
            }

            _alertInputDialog.Show();
            // The button is fetched after Show because an AlertDialog creates its buttons when it
            // is shown. It starts disabled so that an empty entry cannot be confirmed.
            _buttonDialogPositive = _alertInputDialog.GetButton((int)DialogButtonType.Positive);
            _buttonDialogPositive.Enabled = false;
        }

        private void InputTextCustomSelectionText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Any text of at least one character, spaces included, enables OK; clearing the field
            // disables it again.
            if (_inputTextCustomSelectionName.Text.Length > 0)
            {
                _buttonDialogPositive.Enabled = true;
                return;
            }
            _buttonDialogPositive.Enabled = false;
        }

        private void SetCustomSelection(string selectionText)
        {
            // After the view model takes the text, SetLayout rebuilds both adapters from its
            // current Values and options, which splits the entries into predefined and custom
            // again.
            ViewModel.AddSelection(selectionText);
            SetLayout();
            ((InJobActivity) Context).ScrollTo(View.Bottom);
        }
    }

    public class SelectionStepItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The fragment gives both adapters the same list instance. An edit made through one
        /// adapter is seen by the other, and this list is what ConfirmSelection receives.
        /// </summary>
        private System.Collections.Generic.IList<string> _selectedItemList;

        private readonly System.Collections.Generic.IList<SelectionStepItemViewHolder> _itemViewHolderList;
        private readonly Context _context;
        private readonly bool _isLoopStep;
        private readonly ISelectionListener _selectionListener;

        public override int ItemCount => SelectionItemList.Count;
        public System.Collections.Generic.IList<SelectionListItem> SelectionItemList { get; private set; }
        /// <summary>
        /// When false, taps leave every item and the shared selection list unchanged.
        /// </summary>
        public bool IsClickable { get; set; } = true;

        public SelectionStepItemAdapter(Context context, ISelectionListener selectionListener, bool isLoopStep = false)
        {
            _context = context;
            _itemViewHolderList = new System.Collections.Generic.List<SelectionStepItemViewHolder>();
            _isLoopStep = isLoopStep;
            _selectionListener = selectionListener;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var selectionStepItemViewHolder = holder as SelectionStepItemViewHolder;
            if (SelectionItemList != null)
            {
                if (selectionStepItemViewHolder != null)
                {
                    selectionStepItemViewHolder.SetItem(SelectionItemList[position]);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(_context).Inflate(Resource.Layout.selection_item_layout, parent, false);
            var itemViewHolder = new SelectionStepItemViewHolder(_context, this, itemView, _isLoopStep);
            _itemViewHolderList.Add(itemViewHolder);
            return itemViewHolder;
        }

        public void ItemClicked(SelectionStepItemViewHolder viewHolder, SelectionListItem selectionListItem)
        {
            if (!IsClickable)
            {
                return;
            }

            // Flips the item and then keeps the shared list in step with it: selecting appends the
            // text, and deselecting removes one copy if present. For example, with a shared list
            // of {B}, tapping A gives {B, A}, and tapping B next gives {A}.
            selectionListItem.IsSelected = !selectionListItem.IsSelected;

            if(selectionListItem.IsSelected)
            {
                _selectedItemList.Add(selectionListItem.ItemText);
            }
            else if(_selectedItemList.Contains(selectionListItem.ItemText))
            {
                _selectedItemList.Remove(selectionListItem.ItemText);
            }

            // Redraws this row for its new state, then reports the whole shared list.
            viewHolder.SetItem(selectionListItem);
            _selectionListener.ConfirmSelection(_selectedItemList);
        }

        public void SetItems(System.Collections.Generic.IList<string> itemList, System.Collections.Generic.IList<string> selectedItemList)
        {
            // Each text becomes an item that is preselected when the selected list contains it.
            // The items are stored as a fixed array, and the selected list is kept by reference
            // for later taps.
            SelectionItemList = itemList.Select(CreateSelectionListItem(selectedItemList)).ToArray();
            _selectedItemList = selectedItemList;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns a per-text factory bound to the given selected list, so every item's initial
        /// state comes from that same list.
        /// </summary>
        private Func<string, SelectionListItem> CreateSelectionListItem(System.Collections.Generic.IList<string> selectedItemList)
        {
            return (x => new SelectionListItem
            {
                ItemText = x,
                IsSelected = selectedItemList.Contains(x)
            });
        }
    }

    public class SelectionStepItemViewHolder : RecyclerView.ViewHolder
    {
        private readonly Context _context;
        private readonly SelectionStepItemAdapter _adapter;
        private readonly bool _isLoopStep;
        private SelectionListItem _selectionListItem;
        private Button _buttonItemSelection;

        public SelectionStepItemViewHolder(Context context, SelectionStepItemAdapter adapter, View itemView, bool isLoopStep = false) : base(itemView)
        {
            _context = context;
            _adapter = adapter;
            _isLoopStep = isLoopStep;

            _buttonItemSelection = itemView.FindViewById<Button>(Resource.Id.buttonItemSelection);
            _buttonItemSelection.Click += ItemView_Click;
        }

        /// <summary>
        /// Keeps the item so that a later tap can pass it back to the adapter; the button's look
        /// then follows IsSelected.
        /// </summary>
        public void SetItem(SelectionListItem selectionListItem)
        {
            _selectionListItem = selectionListItem;
            _buttonItemSelection.Text = selectionListItem.ItemText;

            if (selectionListItem.IsSelected)
            {
                UpdateViewToSelectState();
            }
            else
            {
                UpdateViewToDeselectState();
            }
        }

        /// <summary>
        /// Clears only the item's flag and look. The adapter's shared list and the view model are
        /// not updated here.
        /// </summary>
        public void DeselectItem()
        {
            _selectionListItem.IsSelected = false;
            UpdateViewToDeselectState();
        }

        private void UpdateViewToSelectState()
        {
            if (_isLoopStep)
            {
                _buttonItemSelection.SetBackgroundResource(Resource.Drawable.selection_button_selected_loop_background);
            }
            else
            {
                _buttonItemSelection.SetBackgroundResource(Resource.Drawable.selection_button_selected_not_loop_background);
            }

            // Selected text uses the loop colour in both loop and non-loop modes.
            _buttonItemSelection.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.media_step_loop));
        }

        private void UpdateViewToDeselectState()
        {
            if (_isLoopStep)
            {
                _buttonItemSelection.SetBackgroundResource(Resource.Drawable.selection_button_background_loop);
                // Unselected loop rows use white text, while non-loop rows use the non-loop
                // colour.
                _buttonItemSelection.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.white));
            }
            else
            {
                _buttonItemSelection.SetBackgroundResource(Resource.Drawable.selection_button_background_not_loop);
                _buttonItemSelection.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.media_step_not_loop));
            }
        }

        /// <summary>
        /// Passes the item last given to SetItem, so a reused holder reports the row it currently
        /// shows.
        /// </summary>
        private void ItemView_Click(object sender, EventArgs e)
        {
            _adapter.ItemClicked(this, _selectionListItem);
        }
    }
}
