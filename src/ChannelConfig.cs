using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// A channel configuration class.
    /// </summary>
    public class ChannelConfig {

        /// <summary>
        /// Get or set if recording for this channel is enabled.
        /// </summary>
        public bool? Recording {
            get; set;
        }

        /// <summary>
        /// Convert this channel configuration to JSON format.
        /// </summary>
        /// <returns>A JSON string.</returns>
        public string ToJson() {
            return ToJson(this);
        }

        /// <summary>
        /// Convert a channel configuration to a JSON string.
        /// </summary>
        /// <param name="channelConfig">The channel config.</param>
        public static string ToJson(ChannelConfig channelConfig) {
            // Recording is written only when it has a value. A null leaves the key out, and
            // FromJson then leaves it null again.
            return JsonSerializer.SerializeObject(channelConfig, delegate (ChannelConfig config, Dictionary<string, string> dict) {
                if (config.Recording.HasValue) {
                    dict["recording"] = JsonSerializer.SerializeBoolean(config.Recording);
                }
            });
        }

        /// <summary>
        /// Convert a JSON string to a channel configuration.
        /// </summary>
        /// <param name="channelConfigJson">The channel configuration JSON.</param>
        public static ChannelConfig FromJson(string channelConfigJson) {
            return JsonSerializer.DeserializeObject(channelConfigJson,
                delegate () { return new ChannelConfig(); },
                delegate (ChannelConfig config, string key, string value) {
                    // Unrecognised keys are ignored. A missing "recording" key leaves Recording
                    // null.
                    switch (key) {
                        case "recording":
                            config.Recording = JsonSerializer.DeserializeBoolean(value);
                            break;
                    }
                });
        }
    }

    class SendItem {
        public Message Request { get; set; }

        public Message Response { get; set; }

        public Promise<Message> Promise { get; set; }

        public int ResendIndex { get; set; }

        public bool LastInBatch { get; set; }

        public int SendCounter { get; set; }

        public int SendBackoff { get; set; }

        public bool Retry { get; set; }

        public Exception Exception { get; set; }
    }
}
