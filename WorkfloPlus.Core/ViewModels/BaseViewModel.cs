/*
 * Base for screen view models that raise property change notifications, report analytics events
 * and call into a host object registered at run time. Setters go through SetProperty, which raises
 * PropertyChanged only when the value really changes. The host must be registered with
 * RegisterHostCapability before InvokeShowAlert or InvokeNavigate, which check its interfaces with
 * HasCapability and throw when the needed one is absent. After Dispose, the shared _disposed flag
 * makes notifications and host calls return silently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Base of the screen view models: change notification, host capabilities (alerts and
    /// navigation), analytics and the inactivity timers behind auto sign-out.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IBaseViewModel, IDisposable
    {
        private const string AnalyticsViewStartEventSuffix = " View Started";

        private readonly IAnalytics _analytics;
        private readonly IAutoSignoutController _autoSignoutController;
        private bool _isBusy;
        protected bool _disposed;
        protected IHostCapability _capabilities;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string AnalyticsScreenName { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        protected BaseViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
        {
            _analytics = analytics;
            _autoSignoutController = autoSignoutController;
        }

        /// <summary>
        /// Each call replaces the previous host; passing null makes every HasCapability check
        /// false.
        /// </summary>
        public void RegisterHostCapability(IHostCapability capabilities)
        {
            _capabilities = capabilities;
        }

        public bool HasCapability(Type capabilityType)
        {
            // Matches the interfaces of the registered host's runtime type; false while no host
            // is registered.
            return _capabilities != null && _capabilities.GetType().GetInterfaces()
                .Any(i => i.UnderlyingSystemType == capabilityType);
        }

        /// <summary>
        /// Any user interaction restarts the countdown to auto sign-out.
        /// </summary>
        public virtual void ResetInactivityTimers()
        {
            _autoSignoutController?.ResetInactivityTimers();
        }

        /// <summary>
        /// Records that the screen was shown, e.g. "Login View Started", with optional extra
        /// properties.
        /// </summary>
        public void TrackViewStartEvent(IDictionary<string, string> properties = null)
        {
            TrackEvent(AnalyticsScreenName + AnalyticsViewStartEventSuffix, properties);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only a call with disposing set to true marks the view model disposed, and Dispose()
            // passes true; InJobViewModel's override disposes its current step first, then calls
            // this.
            _disposed = disposing;
        }

        protected void TrackEvent(string name, IDictionary<string, string> properties)
        {
            // With no analytics service given, events are dropped without error.
            _analytics?.TrackEvent(name, properties);
        }

        /// <summary>
        /// Compares with the default equality comparer, so assigning IsBusy true twice raises one
        /// notification; CallerMemberName supplies the property name when called from a setter.
        /// Returns whether the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Notifications are dropped after disposal, so no handler runs on a disposed screen.
            if (_disposed)
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void InvokeShowAlert(int id)
        {
            if (_disposed)
                return;

            // A host lacking IAlert, or no host at all, throws CapabilityNotRegisteredException
            // rather than dropping the alert.
            if (!HasCapability(typeof(IAlert)))
                throw new CapabilityNotRegisteredException("The host set for this viewmodel does not have the IAlert capability");

            (_capabilities as IAlert)?.ShowAlert(id);
        }

        /// <summary>
        /// navigationObject goes to the host unchanged, e.g. InJobViewModel passes the job instance
        /// id on the way to JobCompleteViewModel.
        /// </summary>
        protected void InvokeNavigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            if (_disposed)
                return;

            if (!HasCapability(typeof(INavigator)))
                throw new CapabilityNotRegisteredException("The host set for this viewmodel does not have the INavigator capability");

            (_capabilities as INavigator)?.Navigate<T>(navigationObject);
        }
    }
}
