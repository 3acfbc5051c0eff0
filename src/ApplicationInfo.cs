/*
 * Gives ApplicationInfo JSON conversion through the shared JsonSerializer. Writing uses a callback
 * that fills a key/value dictionary, and reading uses a factory plus a per-key callback. Every
 * property it handles comes from Info.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    /// <summary>
    /// Represents application info.
    /// </summary>
    public class ApplicationInfo : Info
    {
        /// <summary>
        /// Convert the application info to JSON.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return ToJson(this);
        }

        /// <summary>
        /// Adds no keys of its own, so the JSON holds exactly what Info writes.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);
        }

        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);
        }

        public static string ToJson(ApplicationInfo application)
        {
            return JsonSerializer.SerializeObject(application, (ApplicationInfo info, Dictionary<string, string> dict) =>
            {
                info.SerializeProperties(dict);
            });
        }

        public static ApplicationInfo FromJson(string applicationInfoJson)
        {
            // The factory makes an empty ApplicationInfo, and each parsed key is then passed to
            // DeserializeProperties to fill it.
            return JsonSerializer.DeserializeObject(applicationInfoJson, () => new ApplicationInfo(), (ApplicationInfo info, string key, string value) =>
            {
                info.DeserializeProperties(key, value);
            });
        }
    }
}
