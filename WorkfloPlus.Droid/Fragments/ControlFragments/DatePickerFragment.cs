/*
 * Wraps the platform date and time picker dialogs in dialog fragments. A caller stores a starting
 * value with SetSelectedDate or SetSelectedTime before the dialog is shown, and OnCreateDialog
 * opens the picker at that value. The fragment is registered as the dialog's listener, so it
 * receives the user's choice and raises DateSelected or TimeSelected with it, carried by the two
 * event-argument classes. VisibleOnFinishWebViewClient makes a web view visible once its page has
 * finished loading.
 */
using System;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Format;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace WorkfloPlus.Droid.Fragments.ControlFragments
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public event EventHandler<DateSelectedEventArgs> DateSelected;
        private DateTime _selectedDate;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Android months count from 0 while DateTime months count from 1, so March (3) is
            // passed as 2. Without a prior SetSelectedDate, the picker opens on the default
            // DateTime, 1 January of year 1.
            return new DatePickerDialog(Activity, this, _selectedDate.Year, _selectedDate.Month - 1, _selectedDate.Day);
        }

        public void OnDateSet(DatePicker view,
            int year,
            int month,
            int dayOfMonth)
        {
            // Adds 1 back to the zero-based month, so a picked month of 2 becomes March; the time
            // of day is midnight.
            var selectedDate = new DateTime(year, month + 1, dayOfMonth);
            DateSelected?.Invoke(this, new DateSelectedEventArgs
            {
                SelectedDate = selectedDate
            });
        }
        
        public void SetSelectedDate(DateTime selectedDate)
        {
            _selectedDate = selectedDate;
        }
    }

    public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        public event EventHandler<TimeSelectedEventArgs> TimeSelected;
        private TimeSpan _selectedTime;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The picker follows the device's 12- or 24-hour setting.
            var is24Hour = DateFormat.Is24HourFormat(Activity);
            return new TimePickerDialog(Activity, this, _selectedTime.Hours, _selectedTime.Minutes, is24Hour);
        }

        public void OnTimeSet(TimePicker view,
            int hourOfDay,
            int minute)
        {
            // Seconds are always zero, because the picker yields only hours and minutes.
            var selectedTime = new TimeSpan(hourOfDay, minute, 0);
            TimeSelected?.Invoke(this, new TimeSelectedEventArgs
            {
                SelectedTime = selectedTime
            });
        }
        
        public void SetSelectedTime(TimeSpan selectedTime)
        {
            _selectedTime = selectedTime;
        }
    }

    public class DateSelectedEventArgs : EventArgs
    {
        public DateTime SelectedDate { get; set; }
    }

    public class TimeSelectedEventArgs : EventArgs
    {
        public TimeSpan SelectedTime { get; set; }
    }

    public class VisibleOnFinishWebViewClient : WebViewClient
    {
        public override void OnPageFinished(WebView view,
            string url)
        {
            base.OnPageFinished(view, url);
            // Callers that hide the view while it loads rely on this to show it once loading ends.
            view.Visibility = ViewStates.Visible;
        }
    }
}
