/*
 * Builds one case-insensitive extension table when the type is first used, and then each lookup is
 * a single dictionary read. For example, "Report.PDF" gives the extension ".PDF", which matches
 * ".pdf" and returns Docs, while "notes" has no extension and falls to File.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WorkfloPlus.Core.ViewUtilities
{
    /// <summary>
    /// Picks an asset's kind from its file extension (case ignored); ".url" files are internet
    /// shortcuts. Anything unknown, or no extension, is a plain File.
    /// </summary>
    public class AssetFileType : IAssetFileType
    {
        private static readonly Dictionary<string, AssetType> ExtensionTypes = Build(
            (AssetType.Image, new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".heif" }),
            (AssetType.Video, new[] { ".mp4", ".mov", ".m4v", ".3gp", ".3g2", ".mkv", ".webm", ".avi", ".wmv" }),
            (AssetType.Audio, new[] { ".mp3", ".m4a", ".aac", ".wav", ".ogg", ".oga", ".flac", ".amr", ".3ga", ".wma" }),
            (AssetType.Docs, new[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".odt", ".ods", ".odp", ".rtf", ".txt", ".csv" }),
            (AssetType.Url, new[] { ".url" }));

        public AssetType GetAssetType(string filePath)
        {
            // A null or empty path skips Path.GetExtension and looks up the empty string, which no
            // entry holds, so the result is File.
            var extension = string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetExtension(filePath);
            return ExtensionTypes.TryGetValue(extension, out var assetType) ? assetType : AssetType.File;
        }

        private static Dictionary<string, AssetType> Build(params (AssetType type, string[] extensions)[] groups)
        {
            var map = new Dictionary<string, AssetType>(StringComparer.OrdinalIgnoreCase);
            foreach (var (type, extensions) in groups)
            {
                foreach (var extension in extensions)
                    map[extension] = type;
            }

            return map;
        }
    }
}
