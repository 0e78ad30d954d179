/*
 * Opens the files attached to a step, which sit in the workflow folder. Initialize stores a copy
 * of the file names and the folder path. After that, each list row index maps to a full path
 * through GetAssetPath and to an asset type through the injected IAssetFileType. OpenAsset checks
 * that the file is on disk. It reads an internet shortcut for its link and hands any other file to
 * the file viewer. Each failure reaches the host as one of the three alert ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.FileViewer;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The files attached to a step, kept in the workflow folder: each opens in the app that
    /// handles it, and an internet shortcut (.url) opens its link.
    /// </summary>
    public class AssetListViewModel : BaseViewModel
    {
        /// <summary>
        /// Ids passed to InvokeShowAlert by OpenAsset; the host picks the message from the id.
        /// </summary>
        public const int NoApplicationAlertId = 1;
        public const int InvalidUrlAlertId = 2;
        public const int AssetNotFoundAlertId = 3;

        private readonly IFileViewerComponent _fileViewerComponent;
        private readonly IAssetFileType _assetFileType;
        private readonly ILogger _logger;

        public AssetListViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IFileViewerComponent fileViewerComponent, IAssetFileType assetFileType, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _fileViewerComponent = fileViewerComponent;
            _assetFileType = assetFileType;
            _logger = logger;
        }

        public override string AnalyticsScreenName => "AssetList";

        public IList<string> Assets { get; private set; } = new List<string>();

        public string AssetFolderPath { get; private set; }

        public void Initialize(IList<string> assets, string assetFolderPath)
        {
            // Copies the list so that later changes to the caller's list cannot shift the row
            // indexes. A null list gives an empty one, and a null folder gives an empty string, so
            // Path.Combine then returns the bare file name.
            Assets = assets?.ToList() ?? new List<string>();
            AssetFolderPath = assetFolderPath ?? string.Empty;
        }

        public AssetType GetAssetType(int index)
        {
            // Expects a valid index and throws from the list otherwise; OpenAsset checks the range
            // before calling it.
            return _assetFileType.GetAssetType(Assets[index]);
        }

        public string GetAssetPath(int index)
        {
            return Path.Combine(AssetFolderPath, Assets[index]);
        }

        public void OpenAsset(int index)
        {
            // A tap outside the list is ignored without an alert.
            if (index < 0 || index >= Assets.Count)
                return;

            var filePath = GetAssetPath(index);
            // Checked before the type, so a missing shortcut gets the not-found alert rather than
            // failing when it is read.
            if (!File.Exists(filePath))
            {
                InvokeShowAlert(AssetNotFoundAlertId);
                return;
            }

            // A shortcut never goes through CanOpen: its link is opened in place of the file.
            if (GetAssetType(index) == AssetType.Url)
            {
                var url = ReadShortcutUrl(filePath);
                if (url == null)
                    InvokeShowAlert(InvalidUrlAlertId);
                else
                    _fileViewerComponent.OpenUrl(url);
            }
            else if (_fileViewerComponent.CanOpen(filePath))
            {
                _fileViewerComponent.Open(filePath);
            }
            else
            {
                InvokeShowAlert(NoApplicationAlertId);
            }
        }

        /// <summary>
        /// The "URL=" line of an internet shortcut, when it holds a web address; null otherwise.
        /// </summary>
        private string ReadShortcutUrl(string filePath)
        {
            try
            {
                // Takes the first line that starts with URL=, matched in any case, and drops those
                // four characters, so "url= example.com " gives "example.com".
                var url = File.ReadLines(filePath)
                    .FirstOrDefault(l => l.StartsWith("URL=", StringComparison.OrdinalIgnoreCase))?.Substring(4).Trim();
                if (string.IsNullOrEmpty(url))
                    return null;

                var candidate = url.Contains("://") ? url : "http://" + url;
                return Uri.TryCreate(candidate, UriKind.Absolute, out var uri) && uri.Host.Contains('.') &&
                       (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    ? candidate
                    : null;
            }
            catch (Exception ex)
            {
                // A read error is logged and returns null, which OpenAsset shows as the
                // invalid-URL alert.
                _logger.Error($"Failed to read the shortcut {filePath}", ex);
                return null;
            }
        }
    }
}
