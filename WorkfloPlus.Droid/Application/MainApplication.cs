/*
 * Bootstraps the Android process by building the dependency container and app-wide services before
 * any screen runs. When Android creates the application object, OnCreate calls Initialize, which
 * maps shared interfaces to Android implementations and passes the builder and an embedded config
 * stream to the core App. OnCreate then sets up barcode scanning, resolves the logger, hooks
 * unhandled exceptions and creates the notification channel. Initialize must run first, because
 * every later step resolves services through App.Container.
 */
using System;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using Autofac;
using WorkfloPlus.AndroidSyncQueue;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Logging.Droid;
using Cyriro.Mobile.Components.BarcodeScanner;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Bluetooth.Droid;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.FileViewer.Droid;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.LocationProvider.Droid;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.StorageProvider.Droid;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Components.TextToSpeech.Droid;
using Cyriro.Mobile.Components.ThumbnailService;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Application.Support.PathProvider.Droid;
using Cyriro.Mobile.Components.Downloader.Droid;
using Cyriro.Mobile.Components.ThumbnailService.Droid;
using Cyriro.Mobile.Services.Support.Sync;
using Presentation.Droid.Web;
using ZXing.Mobile;
using WorkfloPlus.AndroidNotifications;
using WorkfloPlus.Droid.ExternalApplication;
using WorkfloPlus.Core.ExternalApplication;
using Services.Support.Download.Droid;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Controllers;
using WorkfloPlus.Droid.Factories;
using WorkfloPlus.Droid.Activities;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace WorkfloPlus.Droid.Application
{
    /// <summary>
    /// The Application attribute makes the Android build declare this class as the process's
    /// application object, so it is created before any activity.
    /// </summary>
    [global::Android.App.Application]
    public class MainApplication : global::Android.App.Application
    {
        /// <summary>
        /// Must match the embedded resource's manifest name exactly; otherwise
        /// GetManifestResourceStream returns null instead of throwing.
        /// </summary>
        private const string ConfigFileResourceId = "WorkfloPlus.Droid.Assets.WorkfloPlus.config";
        private const string WriteToFileFolderName = "WorkfloPlus";
        private ILogger _logger;

        /// <summary>
        /// The Android runtime uses this JNI handle constructor to create the managed peer of the
        /// Java application object.
        /// </summary>
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            // Android requires the base implementation to run before the override does its own
            // setup.
            base.OnCreate();
            // Registration happens here, so the resolutions through App.Container below come after
            // it.
            Initialize(ApplicationContext);
            MobileBarcodeScanner.Initialize(this);
            _logger = App.Container.Resolve<ILogger>();
            // Hooked only after the container exists, because the handler resolves
            // IUnhandledExceptionLogger from it.
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;
            
            //Register Notification Channel
            App.Container.Resolve<IScheduledWorkNotifications>().CreateNotificationChannel(this, typeof(SplashScreenActivity), Resource.Drawable.NotificationIcon);
        }

        /// <summary>
        /// Types registered without SingleInstance give a new object on each resolve. Those marked
        /// SingleInstance are shared for the container's lifetime.
        /// </summary>
        public static void Initialize(Context context)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<ExternalBrowser>().As<IExternalBrowser>();
            builder.RegisterType<DroidConnectionFactoryProvider>().As<IConnectionFactoryProvider>();

            //Register DroidStreamStorageProvider
            builder.RegisterType<DroidStreamStorageProvider>().As<IStorageProvider<Stream>>();

            //Register DroidStringStorageProvider
            builder.RegisterType<DroidStringStorageProvider>().As<IStorageProvider<string>>();

            //Logout Controller
            builder.RegisterType<LogoutController>().As<ILogoutController>().SingleInstance();

            //Register StepViewFragmentFactory
            builder.RegisterType<StepViewFragmentFactory>().As<IStepViewFactory<Fragment>>();

            //Register DroidPathProvider
            builder.RegisterType<DroidPathProvider>().As<IPathProvider>();

            //Reauthentication Controller
            builder.RegisterType<ReauthenticationController>().As<IReauthenticationController>().SingleInstance();

            //Register External Application Component
            builder.RegisterType<ExternalApplicationComponent>().As<IExternalApplicationComponent>();
            
            //Register SyncQueue
            builder.RegisterType<AndroidSyncQueue.AndroidSyncQueue>().As<IPlatformSyncQueue>();

            //Register DroidLogger
            var logger = new DroidLogger();
            // The logger is built before the container, so the lambda returns this same instance
            // and it can also be passed directly to DroidLocationProvider below.
            builder.Register(c => logger).As<ILogger>().SingleInstance();

            //Register DroidLocationProvider
            builder.Register(c => new DroidLocationProvider(context, logger)).As<ILocationProvider>().SingleInstance();
            
            //FileViewer Component
            builder.RegisterType<DroidFileViewer>().As<IFileViewerComponent>();
         
            //Register Bluetooth Component
            builder.RegisterType<BluetoothComponent>().As<IBluetoothComponent>();
            // The scanner is shared for the container's lifetime, while a new BluetoothComponent
            // is created on each resolve.
            builder.RegisterType<BluetoothScanner>().As<IBluetoothScanner>().SingleInstance();

            //Register BarcodeScanner Component
            builder.RegisterType<BarcodeScanner>().As<IBarcodeScanner>();
            
            //Register Downloader Component
            builder.RegisterType<DownloaderComponent>().As<IDroidDownloaderComponent>().As<IDownloaderComponent>().SingleInstance();
            
            //Register DownloadService
            builder.RegisterType<DroidDownloadService>().As<IDroidDownloadService>().As<IDownloadService>().SingleInstance();
            
            // No SingleInstance here, so each resolve creates a new thumbnail service.
            builder.RegisterType<DroidThumbnailService>().As<IThumbnailService>();
            builder.RegisterType<ScheduledWorkNotifications>().As<IScheduledWorkNotifications>().SingleInstance();

            // Register Text To Speech Provider
            builder.Register(c => new TextToSpeechProvider(Android.App.Application.Context, App.Container.Resolve<ILogger>())).As<ITextToSpeechProvider>();
            
            // Returns null if no embedded resource has the name in ConfigFileResourceId.
            var appConfigStream = GetAppConfigResourceStream();
            // The core App receives the builder with all platform registrations above, together
            // with the config stream.
            WorkfloPlus.Core.App.Initialize(builder, appConfigStream);
        }

        private static Stream GetAppConfigResourceStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ConfigFileResourceId);
        }

        /// <summary>
        /// Logs the exception first, then terminates, so it is recorded before the process ends.
        /// </summary>
        private void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            App.Container.Resolve<IUnhandledExceptionLogger>().LogException(e.Exception);
            AppTerminator.TerminateTheApp(this);
        }
    }
}
