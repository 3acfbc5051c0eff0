/*
 * Holds the identifier and timestamp shared by stats records, and supplies the JSON write and read
 * hooks that derived stats classes extend.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
    public abstract class BaseStats {

        public string Id {
            get; internal set;
        }

        public DateTime Timestamp {
            get; internal set;
        }

        /// <summary>
        /// Id is written only when it is non-null, but the timestamp is always written, as Unix
        /// milliseconds.
        /// </summary>
        protected virtual void SerializeProperties(Dictionary<string, string> jsonObject) {
            if (Id != null) {
                jsonObject["id"] = JsonSerializer.SerializeString(Id);
            }
            jsonObject["timestamp"] = JsonSerializer.SerializeLong(UnixTimestamp.DateTimeToUnixMillis(Timestamp));
        }

        /// <summary>
        /// Keys other than "id" and "timestamp" are ignored here, so derived overrides handle their
        /// own keys. If DeserializeLong yields null for the timestamp, .Value throws
        /// InvalidOperationException.
        /// </summary>
        protected virtual void DeserializeProperties(string key, string valueJson) {
            switch (key) {
                case "id":
                    Id = JsonSerializer.DeserializeString(valueJson);
                    break;
                case "timestamp":
                    Timestamp = UnixTimestamp.UnixMillisToDateTime(JsonSerializer.DeserializeLong(valueJson).Value);
                    break;
            }
        }
    }
}
