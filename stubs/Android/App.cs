// Stand-in for Android.App (Mono.Android): Application, Activity (lifecycle driven by the stand-in's
// back stack in Platform/Device.cs), dialogs (kept on their activity; their buttons have the ids
// button1/button2/button3 as on Android), date and time pickers (views datePicker "yyyy-MM-dd" and
// timePicker "HH:mm"), notifications (printed as "notification:" lines), manifest attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The running application object (a plain one until the host creates the app's own).</summary>
        public static Context Context => Device.App;

        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly ViewTreeObserver TreeObserver = new ViewTreeObserver();
        internal ActivityState State;
        internal AndroidX.Fragment.App.FragmentManager Fragments;
        internal Menu OptionsMenu;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Activity Caller;
        internal AndroidX.Fragment.App.Fragment CallerFragment;
        internal int RequestCode = -1;
        internal bool NoHistory;
        private ViewGroup _content;

        public Activity() { }

        /// <summary>The decor's content frame (android:id/content) that SetContentView fills.</summary>
        internal ViewGroup Content => _content ??= new FrameLayout(this) { Id = ResTable.Id("id", "content") };

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this) { FragmentManager = Fragments ?? (this as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager };
        public MenuInflater MenuInflater => new MenuInflater();
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public View CurrentFocus => Device.Focused;

        public void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            view.Parent?.RemoveView(view);
            Content.AddView(view);
        }

        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        /// <summary>Runs at once on the main thread, else is queued to it.</summary>
        public void RunOnUiThread(Action action) => MainLoop.Run(action);

        public void Finish() => Device.Finish(this);

        /// <summary>Finishes this activity and every one below it.</summary>
        public void FinishAffinity()
        {
            foreach (var a in Device.Stack.ToArray()) a.Finish();
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode, null);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnUserInteraction() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        internal void PerformCreate(Bundle state) { OnCreate(state); OnPostCreate(state); }
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    internal enum ActivityState { Initialized, Created, Started, Resumed, Destroyed }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _built;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        internal string TitleText { get; set; }
        internal string MessageText { get; set; }
        internal bool Cancelable { get; private set; } = true;
        internal Activity Owner { get; private set; }

        /// <summary>The dialog's window content: title and message are printed apart.</summary>
        internal FrameLayout Window { get; private set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored in this stub, unlike Android, where it sets whether a touch outside the dialog's
        /// window cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void SetContentView(View view)
        {
            EnsureWindow();
            Window.RemoveAllViews();
            view.Parent?.RemoveView(view);
            Window.AddView(view);
        }

        private void EnsureWindow() => Window ??= new FrameLayout(Context);

        /// <summary>Builds the dialog's own views on first show (AlertDialog's buttons).</summary>
        internal virtual void OnBuild() { }

        public void Show()
        {
            EnsureWindow();
            if (!_built) { _built = true; OnBuild(); }
            Owner = Device.OwnerActivity(Context);
            if (!IsShowing) Device.Out("dialog: " + (TitleText ?? MessageText ?? GetType().Name));
            IsShowing = true;
            Owner?.Dialogs.Remove(this);
            Owner?.Dialogs.Add(this);
            Device.RequestLayout();
        }

        public void Hide()
        {
            IsShowing = false;
            Owner?.Dialogs.Remove(this);
        }

        public void Dismiss()
        {
            var was = IsShowing || Owner?.Dialogs.Contains(this) == true;
            Hide();
            if (was) DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    internal sealed class AlertSpec
    {
        public Context Context;
        public string Title, Message;
        public bool Cancelable = true;
        public View View;
        public readonly string[] ButtonText = new string[3];
        public readonly EventHandler<DialogClickEventArgs>[] Handlers = new EventHandler<DialogClickEventArgs>[3];

        public void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            ButtonText[-(int)which - 1] = text;
            Handlers[-(int)which - 1] = handler;
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly AlertSpec _spec;
        private readonly Button[] _buttons = new Button[3];

        internal AlertDialog(AlertSpec spec) : base(spec.Context)
        {
            _spec = spec;
            TitleText = spec.Title;
            MessageText = spec.Message;
            SetCancelable(spec.Cancelable);
        }

        public void SetView(View view) => _spec.View = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) =>
            _spec.SetButton((DialogButtonType)whichButton, text, handler);

        /// <summary>Null until the dialog has been shown, as on Android.</summary>
        public Button GetButton(int whichButton)
        {
            var i = -whichButton - 1;
            return i >= 0 && i < 3 ? _buttons[i] : null;
        }

        internal override void OnBuild()
        {
            var box = new LinearLayout(Context);
            if (_spec.View != null) { _spec.View.Parent?.RemoveView(_spec.View); box.AddView(_spec.View); }
            for (var i = 0; i < 3; i++)
            {
                if (_spec.ButtonText[i] == null) continue;
                var which = -(i + 1);
                var handler = _spec.Handlers[i];
                var b = new Button(Context) { Id = ResTable.Id("id", "button" + (i + 1)), Text = _spec.ButtonText[i] };
                // The dialog's own listener: runs only while no Click handler is attached.
                b.DefaultClick = () => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
                _buttons[i] = b;
                box.AddView(b);
            }
            SetContentView(box);
        }

        public class Builder : Java.Lang.Object
        {
            internal readonly AlertSpec Spec = new AlertSpec();

            public Builder(Context context) { Spec.Context = context; }

            public Builder SetTitle(string title) { Spec.Title = title; return this; }
            public Builder SetMessage(string message) { Spec.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { Spec.Cancelable = cancelable; return this; }
            public Builder SetView(View view) { Spec.View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { Spec.SetButton(DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { Spec.SetButton(DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { Spec.SetButton(DialogButtonType.Neutral, text, handler); return this; }
            /// <summary>
            /// The listener is dropped in this stub, unlike Android, where the builder keeps it and
            /// calls it when an item of a list dialog is selected.
            /// </summary>
            public Builder SetOnItemSelectedListener(AdapterView.IOnItemSelectedListener listener) => this;
            public virtual AlertDialog Create() => new AlertDialog(Spec);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        /// <summary>month is 0-based, as on Android; the picker's text is "yyyy-MM-dd".</summary>
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
            : base(new AlertSpec { Context = context })
        {
            var picker = new DatePicker(context) { Id = ResTable.Id("id", "datePicker"), Value = $"{year:D4}-{month + 1:D2}-{dayOfMonth:D2}" };
            SetView(picker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
            {
                var d = DateTime.ParseExact(picker.Value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                listener?.OnDateSet(picker, d.Year, d.Month - 1, d.Day);
            });
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        /// <summary>The picker's text is "HH:mm".</summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : base(new AlertSpec { Context = context })
        {
            // is24HourView is not used in this stub, unlike Android, where it chooses between a
            // 24-hour picker and an AM/PM picker.
            var picker = new TimePicker(context) { Id = ResTable.Id("id", "timePicker"), Value = $"{hourOfDay:D2}:{minute:D2}" };
            SetView(picker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
            {
                var t = TimeSpan.ParseExact(picker.Value.Trim(), "h\\:mm", CultureInfo.InvariantCulture);
                listener?.OnTimeSet(picker, t.Hours, t.Minutes);
            });
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }
    }

    /// <summary>
    /// Only the default level exists in this stub; Android's enum also has other levels, such as
    /// Low and High, with Default at 3 as here.
    /// </summary>
    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        /// <summary>
        /// Does nothing in this stub, unlike Android, where the channel is registered with the
        /// system and notifications posted to an unregistered channel are not shown on newer
        /// releases.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// context, requestCode and flags are ignored in this stub, unlike Android, where the
        /// request code and flags decide whether a matching existing PendingIntent is reused,
        /// updated or cancelled.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent { Intent = intent };
    }
}
