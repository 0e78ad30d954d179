/*
 * Lets the user edit a step's notes on a screen opened by an intent that carries the current text.
 * OnCreate reads that text, fills the edit box and sets the hint and toolbar title from the view
 * model. The save button returns the edited text as an OK result, and the toolbar home button
 * returns Canceled with no data.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Droid.Activities.Navigation;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// AdjustResize resizes the window when the soft keyboard opens, and StateHidden keeps the
    /// keyboard closed when the screen first appears.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize | Android.Views.SoftInput.StateHidden)]
    public class StepNotesActivity : BaseActivity<StepNotesViewModel>
    {
        private string _notes;

        // Views
        private EditText _inputNotes;
        private ImageButton _buttonSaveNote;
        private Toolbar _toolbar;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before SetText, which copies _notes into the edit box.
            _notes = StepNotesNavigation.ExtractNotesFromNavigationIntent(Intent);
            ViewModel.TrackViewStartEvent();

            SetContentView(Resource.Layout.StepNotesView);
            _inputNotes = FindViewById<EditText>(Resource.Id.inputNotes);
            _buttonSaveNote = FindViewById<ImageButton>(Resource.Id.btnSaveNote);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetupToolbar(_toolbar, true, true, ViewModel.TitleText);

            SetText();
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Home sets Canceled with no result intent, so no edited text goes back; the base
                // handler still runs afterwards.
                SetResult(Result.Canceled);
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }
        protected override void OnStart()
        {
            base.OnStart();
            // The handler is attached here and detached in OnStop, so restarting the activity
            // never stacks duplicate click handlers.
            _buttonSaveNote.Click += ButtonSaveNote_Click;
        }
        protected override void OnStop()
        {
            base.OnStop();
            _buttonSaveNote.Click -= ButtonSaveNote_Click;
        }

        //Logic
        private void SetText()
        {
            _inputNotes.Text = _notes;
            _inputNotes.Hint = ViewModel.NotesHintText;
        }

        //Event Listeners
        private void ButtonSaveNote_Click(object sender, EventArgs e)
        {
            // The result carries whatever text is in the box now, including an empty string.
            var navigationResult = StepNotesNavigation.CreateResultNavigationIntent(this, _inputNotes.Text);
            SetResult(Result.Ok, navigationResult);

            Finish();
        }

    }
}
