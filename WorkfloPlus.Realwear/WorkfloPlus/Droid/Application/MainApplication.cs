/*
 * Sets up the Android process: OnCreate calls Initialize, which registers the Android
 * implementations of the shared service interfaces in an Autofac ContainerBuilder. Initialize then
 * hands the builder and the config stream read from this assembly's embedded resources to
 * App.Initialize. Initialize is static and takes a Context, so it can be called without an
 * instance of this class. Only after it returns does OnCreate attach the unhandled-exception
 * handler, which resolves its logger from App.Container. One DroidLogger object is shared by the
 * container and by the location and text-to-speech providers built by hand.
 */
using System;
using System.IO;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Logging.Droid;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Application.Support.PathProvider.Droid;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Bluetooth.Droid;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.Downloader.Droid;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.FileViewer.Droid;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.LocationProvider.Droid;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.StorageProvider.Droid;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Components.TextToSpeech.Droid;
using Cyriro.Mobile.Components.ThumbnailService;
using Cyriro.Mobile.Components.ThumbnailService.Droid;
using Cyriro.Mobile.Services.Support.Sync;
using Presentation.Droid.Web;
using Services.Support.Download.Droid;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ExternalApplication;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Droid.ExternalApplication;
using WorkfloPlus.Realwear.Activities;
using WorkfloPlus.Realwear.Controllers;

namespace WorkfloPlus.Droid.Application
{
    /// <summary>
    /// The headset app's Application class. It takes the name of the phone app's MainApplication because the
    /// shared sync queue services (SyncQueueServiceAppInitializer) start the app through
    /// WorkfloPlus.Droid.Application.MainApplication.Initialize when they run without the UI.
    /// </summary>
    [global::Android.App.Application]
    public class MainApplication : global::Android.App.Application
    {
        /// <summary>
        /// The embedded config's logical name (see WorkfloPlus.Realwear.csproj).
        /// </summary>
        private const string ConfigFileResourceId = "WorkfloPlus.Realwear.Assets.WorkfloPlus.config";

        /// <summary>
        /// Xamarin.Android needs this (IntPtr, JniHandleOwnership) constructor to wrap the
        /// Java-side application object; without it the runtime cannot create this class.
        /// </summary>
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Runs before the handler below is attached, so an exception thrown while the
            // container is being set up does not reach UnhandledExceptionHandler, which itself
            // resolves from App.Container.
            Initialize(ApplicationContext);
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;
        }

        /// <summary>
        /// Registers the platform classes (as the phone app's MainApplication does, with the headset's own
        /// logout and reauthentication controllers) and builds the app's container.
        /// </summary>
        public static void Initialize(Context context)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<ExternalBrowser>().As<IExternalBrowser>();
            builder.RegisterType<DroidConnectionFactoryProvider>().As<IConnectionFactoryProvider>();
            builder.RegisterType<DroidStreamStorageProvider>().As<IStorageProvider<Stream>>();
            builder.RegisterType<DroidStringStorageProvider>().As<IStorageProvider<string>>();
            // SingleInstance gives the whole container one shared LogoutController; registrations
            // without it give a new instance on every resolve.
            builder.RegisterType<LogoutController>().As<ILogoutController>().SingleInstance();
            builder.RegisterType<DroidPathProvider>().As<IPathProvider>();
            builder.RegisterType<ReauthenticationController>().As<IReauthenticationController>().SingleInstance();
            builder.RegisterType<ExternalApplicationComponent>().As<IExternalApplicationComponent>();
            builder.RegisterType<AndroidSyncQueue.AndroidSyncQueue>().As<IPlatformSyncQueue>();

            // One logger for the container and the location provider built before it.
            var logger = new DroidLogger();
            builder.Register(c => logger).As<ILogger>().SingleInstance();
            // Registered as a delegate so the provider gets the Context argument, which Autofac
            // cannot supply; SingleInstance makes the delegate run at most once, on first resolve.
            builder.Register(c => new DroidLocationProvider(context, logger)).As<ILocationProvider>().SingleInstance();
            builder.RegisterType<DroidFileViewer>().As<IFileViewerComponent>();
            builder.RegisterType<BluetoothComponent>().As<IBluetoothComponent>();
            // One registration under two interfaces, so with SingleInstance the same object
            // answers both IDroidDownloaderComponent and IDownloaderComponent.
            builder.RegisterType<DownloaderComponent>().As<IDroidDownloaderComponent>().As<IDownloaderComponent>().SingleInstance();
            builder.RegisterType<DroidDownloadService>().As<IDroidDownloadService>().As<IDownloadService>().SingleInstance();
            builder.RegisterType<DroidThumbnailService>().As<IThumbnailService>();
            // Uses the static Application.Context rather than the context argument, and has no
            // SingleInstance, so each resolve makes a new TextToSpeechProvider that shares the one
            // logger.
            builder.Register(c => new TextToSpeechProvider(global::Android.App.Application.Context, logger)).As<ITextToSpeechProvider>();

            // GetManifestResourceStream returns null when no resource has exactly the name
            // ConfigFileResourceId, and App.Initialize would then receive null.
            App.Initialize(builder, Assembly.GetExecutingAssembly().GetManifestResourceStream(ConfigFileResourceId));
        }

        private void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            App.Container.Resolve<IUnhandledExceptionLogger>().LogException(e.Exception);
            // Logging comes first so the exception is recorded before the app is terminated.
            AppTerminator.TerminateTheApp(this);
        }
    }
}
