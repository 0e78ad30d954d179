/*
 * Base fragment that lazily resolves its view model of type T from the app container and listens
 * to its property changes from OnCreate until OnDestroy. Subclasses react by overriding
 * ViewModel_PropertyChanged.
 */
using System.ComponentModel;
using Android.OS;
using AndroidX.Fragment.App;
using Autofac;
using WorkfloPlus.Core;
using WorkfloPlus.Core.ViewModels;

namespace WorkfloPlus.Droid.Fragments
{
    public class BaseFragment<T> : Fragment where T : BaseViewModel
    {
        private T _viewModel;
        protected T ViewModel => _viewModel ?? (_viewModel = App.Container.Resolve<T>());

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // A retained instance is kept across configuration changes, so both the view model and
            // the subscription outlive activity recreation.
            RetainInstance = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {}
    }
}
