/*
 * Appends one numbered voice help command per asset to an existing help list, choosing the command
 * by the asset's resolved type.
 */
using System.Collections.Generic;
using Autofac;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Realwear.Extensions
{
    public static class ListExtensions
    {
        public static void AddAssetHelpCommands(this List<string> helpCommands, IEnumerable<string> assets)
        {
            var assetFileType = App.Container.Resolve<IAssetFileType>();
            // Numbering starts at 1 and follows asset order, so the third asset yields a command
            // formatted with 3. The counter runs across all assets, not per type.
            var i = 1;
            foreach (var asset in assets)
            {
                switch (assetFileType.GetAssetType(asset))
                {
                    case AssetType.Image:
                        helpCommands.Add(string.Format(InJob.ViewImage, i));
                        break;

                    case AssetType.Audio:
                        helpCommands.Add(string.Format(InJob.PlayAudio, i));
                        break;

                    case AssetType.Video:
                        helpCommands.Add(string.Format(InJob.ViewVideo, i));
                        break;

                    // Any type other than image, audio or video falls back to the generic
                    // view-file command.
                    default:
                        helpCommands.Add(string.Format(InJob.ViewFile, i));
                        break;
                }

                i++;
            }
        }
    }
}
