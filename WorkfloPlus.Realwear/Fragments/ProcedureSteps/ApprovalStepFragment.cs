/*
 * Shows an approval step and drives its request, cancel and override actions from whatever
 * approval status the step's view model reports. OnCreateView subscribes to the view model's
 * property changes, registers the fragment as its alert host and initialises it, then binds text
 * and visibility. OnStart and OnStop pair the button handlers with status polling, so polling runs
 * only while the fragment is started. Status changes come back through ViewModel_PropertyChanged,
 * which redraws on the UI thread and moves to the next step once the view model enables it.
 * Overriding goes through a dialog that requires a reason of at least MinReasonChars characters
 * before it reaches the view model.
 */
using System;
using System.ComponentModel;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;

using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Models.Approval;

using Presentation.Droid.Alerts;

using WorkfloPlus.AndroidViewModels;
using WorkfloPlus.Core.LocalizationStrings.ApprovalStep;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    /// <summary>
    /// Serves as the view model's alert host through IAlert and as a layout listener on the
    /// description, so the read-more button is decided only after the text has been measured.
    /// </summary>
    public class ApprovalStepFragment : BaseStepFragment<ApprovalStepViewModel>, IAlert, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Shortest override reason accepted: with 4, a three-character reason such as "abc" is
        /// refused and "abcd" is passed on.
        /// </summary>
        private const int MinReasonChars = 4;

        private Button _buttonReadMore;
        private RelativeLayout _layoutUnapproved;
        private TextView _labelRequestApproval;
        private ImageView _imageApprovalStatus;
        private TextView _labelApprovalStatus;
        private LinearLayout _layoutApproved;
        private Button _buttonRequestApproval;
        private Button _buttonOverrideApproval;
        private Button _buttonCancelRequest;
        /// <summary>
        /// The override dialog's buttons are fetched only after the dialog is shown; DismissDialog
        /// treats a non-null _buttonDialogPositive as the sign that a dialog was built and wired.
        /// </summary>
        private Button _buttonDialogPositive;
        private Button _buttonDialogNegative;
        private Button _buttonDialogNeutral;
        private EditText _inputTextReason;
        private Android.App.AlertDialog _alertInputDialog;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_procedure_step_approval, container, false);

            // Unsubscribed again in OnDestroyView; the handler itself ignores events while the
            // fragment is not visible, is being removed or its activity is finishing.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Registering this fragment lets the view model call ShowAlert with its alert ids.
            ViewModel.RegisterHostCapability(this);
            ViewModel.Initialize();

            LabelTitle = view.FindViewById<TextView>(Resource.Id.stepTitleApproval);
            LabelDescription = view.FindViewById<TextView>(Resource.Id.stepDescription);

            _buttonReadMore = view.FindViewById<Button>(Resource.Id.buttonReadMore);
            _buttonCancelRequest = view.FindViewById<Button>(Resource.Id.buttonCancelRequest);
            _buttonOverrideApproval = view.FindViewById<Button>(Resource.Id.buttonOverrideApproval);
            _buttonRequestApproval = view.FindViewById<Button>(Resource.Id.buttonRequestApproval);

            _layoutApproved = view.FindViewById<LinearLayout>(Resource.Id.layoutApproved);
            _layoutUnapproved = view.FindViewById<RelativeLayout>(Resource.Id.layoutUnapproved);

            _labelApprovalStatus = view.FindViewById<TextView>(Resource.Id.labelApprovalStatus);
            _labelRequestApproval = view.FindViewById<TextView>(Resource.Id.labelRequestApproval);

            _imageApprovalStatus = view.FindViewById<ImageView>(Resource.Id.imageApprovalStatus);

            // The description text is set here, before the layout listener is attached, so the
            // first layout pass measures the real content.
            SetText();
            SetVisibility();
            // All help flags start off; CheckDescriptionLength turns the first one on after layout
            // if the description turns out to be truncated.
            InJobActivity.SetHelp(false, false, false, false, false, false, false, false, false);
            // Each layout pass re-runs CheckDescriptionLength; the listener is removed in
            // OnDestroyView.
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        public override void OnStart()
        {
            base.OnStart();

            _buttonReadMore.Click += ButtonReadMore_Click;
            _buttonCancelRequest.Click += ButtonCancelRequest_Click;
            _buttonOverrideApproval.Click += ButtonOverrideApproval_Click;
            _buttonRequestApproval.Click += ButtonRequestApproval_Click;

            // Polling runs only between OnStart and OnStop, so a stopped fragment does not keep
            // checking the status.
            ViewModel.StartApprovalStatusCheckPolling();
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonCancelRequest.Click -= ButtonCancelRequest_Click;
            _buttonOverrideApproval.Click -= ButtonOverrideApproval_Click;
            _buttonRequestApproval.Click -= ButtonRequestApproval_Click;

            ViewModel.StopApprovalStatusCheckPolling();
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        public void ShowAlert(int id)
        {
            // Alerts are dropped when the activity is finishing, the fragment is being removed or
            // it is not visible, so no dialog is opened on a host that is going away.
            if (!Activity.IsFinishing && !IsRemoving && IsVisible)
            {
                // Marshalled onto the UI thread so the view model can raise alerts from whichever
                // thread it is on.
                InJobActivity.RunOnUiThread(() =>
                {
                    switch (id)
                    {
                        case ApprovalStepViewModel.AlertErrorCancellingRequest:
                            AlertFactory.GetAlert(InJobActivity,
                                ApprovalStepStrings.RequestApproval,
                                ApprovalStepStrings.ErrorCancellingRequest,
                                GenericStrings.Ok).Show();
                            break;

                        case ApprovalStepViewModel.AlertErrorCheckingStatus:
                            // The status-check error offers Retry and Cancel; the supplied
                            // callback restarts status polling, and the other action is null.
                            AlertFactory.GetAlert(InJobActivity,
                                ApprovalStepStrings.RequestApproval,
                                ApprovalStepStrings.ErrorCheckingStatus,
                                GenericStrings.Retry,
                                GenericStrings.Cancel,
                                null,
                                () => ViewModel.StartApprovalStatusCheckPolling()).Show();
                            break;

                        case ApprovalStepViewModel.AlertErrorRequestingApproval:
                            AlertFactory.GetAlert(InJobActivity,
                                ApprovalStepStrings.RequestApproval,
                                ApprovalStepStrings.ErrorRequestingApproval,
                                GenericStrings.Ok).Show();
                            break;

                        // Ids this fragment does not know show nothing.
                        default:
                            return;
                    }
                });
            }
        }

        /// <summary>
        /// async void because it is an event handler; the activity is told about the user's action
        /// before the request is awaited.
        /// </summary>
        private async void ButtonRequestApproval_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            await ViewModel.RequestApprovalAsync();
        }

        private void ButtonOverrideApproval_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            ShowOverrideDialog();
        }

        private async void ButtonCancelRequest_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            await ViewModel.CancelApprovalRequestAsync();
        }

        /// <summary>
        /// Fits the description into the space it was given and shows read more only when text is
        /// cut off. The line budget is measured height over line height with integer division, e.g.
        /// 190 px / 40 px gives 4, and a zero line height falls back to 1.
        /// </summary>
        private void CheckDescriptionLength()
        {
            var measuredHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            var visibleLines = lineHeight == 0 ? 1 : measuredHeight / lineHeight;

            // Layout can be null before the first draw; OnPreDraw builds it so LineCount and
            // GetEllipsisCount can be read below.
            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // MaxLines is only ever lowered here, so the relayout this triggers calls back into
            // this method without changing it again. Example: MaxLines 6 with 4 visible lines sets
            // MaxLines to 4.
            if (visibleLines >= 1 && visibleLines < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(visibleLines);
            }

            // Read more stays hidden when the text needs fewer lines than the limit or the last
            // allowed line has no ellipsis; with MaxLines 4 and an ellipsis on line index 3 it is
            // shown. The first SetHelp flag follows the button's visibility.
            if (LabelDescription.Layout.LineCount < LabelDescription.MaxLines || LabelDescription.Layout.GetEllipsisCount(LabelDescription.MaxLines - 1) == 0)
            {
                _buttonReadMore.Visibility = ViewStates.Gone;
                InJobActivity.SetHelp(false, false, false, false, false, false, false, false, false);
            }
            else
            {
                _buttonReadMore.Visibility = ViewStates.Visible;
                InJobActivity.SetHelp(true, false, false, false, false, false, false, false, false);
            }
        }

        private void ButtonReadMore_Click(object sender, EventArgs e)
        {
            var intent = TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description);
            StartActivity(intent);
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonRequestApproval.Text = ViewModel.RequestApprovalButtonText;
            _buttonCancelRequest.Text = ViewModel.CancelRequestButtonText;
            _buttonOverrideApproval.Text = ViewModel.OverrideApprovalButtonText;

            // Both status labels get the same text; only one of their layouts is visible at a
            // time.
            _labelRequestApproval.Text = ViewModel.GetStatusText();
            _labelApprovalStatus.Text = ViewModel.GetStatusText();
        }

        private void SetVisibility()
        {
            // The approved and unapproved layouts are mutually exclusive, switched by
            // ShowUnapprovedLayout.
            _layoutUnapproved.Visibility = ViewModel.ShowUnapprovedLayout ? ViewStates.Visible : ViewStates.Gone;
            _layoutApproved.Visibility = ViewModel.ShowUnapprovedLayout ? ViewStates.Gone : ViewStates.Visible;

            // Cancelling is offered only while a request is Pending.
            _buttonCancelRequest.Visibility = ViewModel.ApprovalStatus == ApprovalStatus.Pending
                ? ViewStates.Visible
                : ViewStates.Gone;
            _buttonOverrideApproval.Visibility = AllowOverrideApproval() ? ViewStates.Gone : ViewStates.Visible;
            _buttonRequestApproval.Visibility = AllowRequestApproval() ? ViewStates.Gone : ViewStates.Visible;

            // A status with no case here, including null, clears the icon.
            switch (ViewModel.ApprovalStatus)
            {
                case ApprovalStatus.NotRequired:
                    _imageApprovalStatus.SetImageResource(Resource.Drawable.grey_tick);
                    break;

                case ApprovalStatus.OnHold:
                    _imageApprovalStatus.SetImageResource(Resource.Drawable.yellow_warning);
                    break;

                case ApprovalStatus.Pending:
                    _imageApprovalStatus.SetImageResource(Resource.Drawable.grey_info);
                    break;

                case ApprovalStatus.Rejected:
                    _imageApprovalStatus.SetImageResource(Resource.Drawable.red_error);
                    break;

                default:
                    _imageApprovalStatus.SetImageDrawable(null);
                    break;
            }
        }

        /// <summary>
        /// True only for NotRequired or Rejected; a null status or any other value gives false.
        /// </summary>
        private bool AllowOverrideApproval()
        {
            var result = false;
            if (ViewModel.ApprovalStatus != null)
            {
                switch (ViewModel.ApprovalStatus)
                {
                    case ApprovalStatus.NotRequired:
                    case ApprovalStatus.Rejected:
                        result = true;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// True only for NotRequired, Pending or Rejected; a null status or any other value gives
        /// false.
        /// </summary>
        private bool AllowRequestApproval()
        {
            var result = false;
            if (ViewModel.ApprovalStatus != null)
            {
                switch (ViewModel.ApprovalStatus)
                {
                    case ApprovalStatus.NotRequired:
                    case ApprovalStatus.Pending:
                    case ApprovalStatus.Rejected:
                        result = true;
                        break;
                }
            }
            return result;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Activity.IsFinishing && !IsRemoving && IsVisible)
            {
                // The property names are matched as literal strings, so they must equal the view
                // model's ApprovalStatus and IsBusy names exactly.
                if (e.PropertyName == "ApprovalStatus")
                {
                    InJobActivity.RunOnUiThread(async () =>
                    {
                        SetText();
                        SetVisibility();

                        // After a status change the fragment advances on its own once the view
                        // model allows the next step.
                        if (ViewModel.IsNextStepEnabled)
                        {
                            await InJobActivity.GoToNextStep();
                        }
                    });
                }
                else if (e.PropertyName == "IsBusy")
                {
                    // While the view model is busy all three action buttons are disabled, so no
                    // second request, cancel or override can be tapped mid-operation.
                    InJobActivity.RunOnUiThread(() =>
                    {
                        _buttonCancelRequest.Enabled = !ViewModel.IsBusy;
                        _buttonOverrideApproval.Enabled = !ViewModel.IsBusy;
                        _buttonRequestApproval.Enabled = !ViewModel.IsBusy;
                    });
                }
            }
        }

        /// <summary>
        /// Builds a non-cancelable dialog with a reason box. Null listeners go to the builder and
        /// the real handlers are wired to the button views after Show, so each button runs only the
        /// handlers below and closing is left to DismissDialog.
        /// </summary>
        private void ShowOverrideDialog()
        {
            using (var dialogBuilder = new Android.App.AlertDialog.Builder(InJobActivity))
            {
                dialogBuilder.SetTitle(ViewModel.OverrideApprovalButtonText);
                dialogBuilder.SetMessage(ApprovalStepStrings.ProvideOverrideReason);
                dialogBuilder.SetCancelable(false);

                var mView = LayoutInflater.Inflate(Resource.Layout.view_ama_reason_input, null);
                _inputTextReason = mView.FindViewById<EditText>(Resource.Id.inputTextReason);

                _inputTextReason.Hint = InJob.AmendmentHint;

                dialogBuilder.SetView(mView);

                dialogBuilder.SetOnItemSelectedListener(null);
                // Slots and labels differ: the positive slot shows the keyboard, the neutral slot
                // cancels and the negative slot, labelled Ok, submits the reason.
                dialogBuilder.SetPositiveButton(GenericStrings.Keyboard, (EventHandler<DialogClickEventArgs>)null);
                dialogBuilder.SetNeutralButton(GenericStrings.Cancel, (EventHandler<DialogClickEventArgs>)null);
                dialogBuilder.SetNegativeButton(GenericStrings.Ok, (EventHandler<DialogClickEventArgs>)null);

                _alertInputDialog = dialogBuilder.Create();
            }

            // GetButton returns the buttons only once the dialog has been shown, so Show has to
            // come before the lookups.
            _alertInputDialog.Show();

            _buttonDialogPositive = _alertInputDialog.GetButton((int)DialogButtonType.Positive);
            _buttonDialogNegative = _alertInputDialog.GetButton((int)DialogButtonType.Negative);
            _buttonDialogNeutral = _alertInputDialog.GetButton((int)DialogButtonType.Neutral);

            _buttonDialogPositive.Click += ButtonDialogPositive_Click;
            _buttonDialogNegative.Click += ButtonDialogNegative_Click;
            _buttonDialogNeutral.Click += ButtonDialogNeutral_Click;

            _alertInputDialog.Show();
        }

        /// <summary>
        /// Submits the reason: text shorter than MinReasonChars tints the box red and keeps the
        /// dialog open; otherwise the reason goes to OverrideApproval and the dialog closes.
        /// </summary>
        private void ButtonDialogNegative_Click(object sender, EventArgs e)
        {
            if (_inputTextReason.Text.Length < MinReasonChars)
            {
                _inputTextReason.Background.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.red));
                return;
            }

            ViewModel.OverrideApproval(_inputTextReason.Text);
            DismissDialog();
        }

        /// <summary>
        /// Focuses the reason box and asks the input method to show the soft keyboard for it.
        /// </summary>
        private void ButtonDialogPositive_Click(object sender, EventArgs e)
        {
            _inputTextReason.RequestFocus();
            ((InputMethodManager)InJobActivity.GetSystemService(Context.InputMethodService)).ShowSoftInput(_inputTextReason, 0);
        }

        private void ButtonDialogNeutral_Click(object sender, EventArgs e)
        {
            DismissDialog();
        }

        /// <summary>
        /// Unhooks the three button handlers before dismissing; does nothing if no dialog has been
        /// shown yet.
        /// </summary>
        private void DismissDialog()
        {
            if (_buttonDialogPositive != null)
            {
                _buttonDialogPositive.Click -= ButtonDialogPositive_Click;
                _buttonDialogNegative.Click -= ButtonDialogNegative_Click;
                _buttonDialogNeutral.Click -= ButtonDialogNeutral_Click;

                _alertInputDialog.Dismiss();
            }
        }
    }
}
