// Stand-in for the game's Parse server (ParseCloud): cloud function checkAnnouncement answers from the JSON file that the environment variable ANNOUNCEMENTS_FILE names (no setting or no file: no announcement); no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            try
            {
                if (name != "checkAnnouncement")
                    throw new InvalidOperationException("Invalid function: " + name);
                return Task.FromResult((T)(object)CheckAnnouncement());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        /// <summary>
        /// The file holds one announcement as a JSON object of its GameAlerts fields, e.g.
        /// {"title": "...", "announcement": "...", "imageUrl": "...", "deepLink": "Collection",
        /// "campaignID": "...", "announcementID": "..."}.
        /// </summary>
        private static ParseObject CheckAnnouncement()
        {
            string path = Environment.GetEnvironmentVariable("ANNOUNCEMENTS_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            var fields = new Dictionary<string, object>();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    fields[property.Name] = property.Value.ValueKind == JsonValueKind.String
                        ? property.Value.GetString()
                        : (property.Value.ValueKind == JsonValueKind.Null ? null : property.Value.GetRawText());
                }
            }
            return ParseObject.Create("GameAlerts", fields);
        }
    }
}
