/*
 * Receives the system's download-complete broadcast and passes the finished download's id to the
 * download service resolved from the app container.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Autofac;
using WorkfloPlus.Core;
using Services.Support.Download.Droid;

namespace WorkfloPlus.Droid.Application
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new [] {"android.intent.action.DOWNLOAD_COMPLETE"})]
    public class DownloadCompleteReceiver : BroadcastReceiver
    {
        private IDroidDownloadService _downloadService;

        public override void OnReceive(Context context, Intent intent)
        {
            _downloadService = App.Container.Resolve<IDroidDownloadService>();
            var downloadId = intent.GetLongExtra("extra_download_id", 0);
            // The service call runs on the thread pool and is not awaited, so OnReceive returns at
            // once and any failure in the call goes unobserved here.
            Task.Run(async () => await _downloadService.OnDownloadCompleteAsync(downloadId)).ConfigureAwait(false);
        }
    }
}
