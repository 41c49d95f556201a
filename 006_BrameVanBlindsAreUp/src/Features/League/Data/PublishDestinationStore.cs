/*
 * Keeps each publish destination's file path and last-published time in the app settings, one
 * string entry per publish id, so this data lives outside the league's CSV files. Set writes the
 * entry as a three-field CSV line: a tag naming DestinationFilePath, then the path, then the time
 * in YMDHMS form. Get parses that line back, and every member ignores Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Data
{
    public static class PublishDestinationStore
    {
        private static string MakeSettingsKey(Guid publishId)
        {
            // Prefixing the id keeps these entries apart from other settings, and each id maps to
            // exactly one key.
            return $"PublishDestination.{publishId}";
        }

        public static bool Contains(Guid publishId)
        {
            if (publishId == Guid.Empty) return false;
            var settings = XPlatform.AppSettings();
            var key = MakeSettingsKey(publishId);
            return settings.Contains(key);
        }

        public static PublishDestination Get(Guid publishId)
        {
            if (publishId == Guid.Empty) return default;

            var settings = XPlatform.AppSettings();
            var key = MakeSettingsKey(publishId);
            if (!settings.Contains(key)) return default;

            var csvFields = XCsvFile.ParseCsvLine(settings.GetString(key), ',');
            // Fewer than three fields means the entry isn't in the layout Set writes, so it reads
            // as absent.
            if (csvFields.Count < 3) return default;

            var fieldName = csvFields[0];
            // The first field tags the layout, and any other tag also yields default.
            if (fieldName == nameof(PublishDestination.DestinationFilePath))
            {
                var path = csvFields[1];
                var lastPublished = XUtils.FromYMDHMS(csvFields[2]);
                return new PublishDestination(publishId)
                {
                    DestinationFilePath = path,
                    LastPublished = lastPublished,
                };
            }
            return default;
        }

        public static void Set(PublishDestination publishDestination)
        {
            if (publishDestination.PublishId == Guid.Empty) return;

            var settings = XPlatform.AppSettings();
            var key = MakeSettingsKey(publishDestination.PublishId);
            var csvLine = new StringBuilder();
            csvLine.Append(nameof(PublishDestination.DestinationFilePath));
            csvLine.Append(',');
            // The path is escaped because a comma inside it would otherwise split into extra
            // fields when ParseCsvLine reads it back.
            csvLine.Append(XCsvFile.ToCsvFieldString(publishDestination.DestinationFilePath, ','));
            csvLine.Append(',');
            csvLine.Append(XCsvFile.ToCsvFieldString(publishDestination.LastPublished.ToYMDHMS(), ','));
            settings.SetString(key, csvLine.ToString());
        }

        public static void Delete(Guid publishId)
        {
            if (publishId == Guid.Empty) return;

            var settings = XPlatform.AppSettings();
            var key = MakeSettingsKey(publishId);
            if (settings.Contains(key))
            {
                settings.Remove(key);
            }
        }
    }
}
