/*
 * Holds per-connection settings: two mute flags, a direction string for each of audio, video and
 * data, a tag and the remote audio and video encodings. It also converts these to and from JSON.
 * The six Local and Remote Disabled properties store nothing themselves. Each reads or rewrites
 * the matching direction string through StreamDirectionHelper, so changing a flag changes the
 * serialized direction and vice versa. New instances start with every direction set to "sendrecv".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VALMEBEX.LiveSwitch {
    /**
    * Connection config blob.
    */
    public class ConnectionConfig {

        public bool LocalAudioMuted { get; set; }

        public bool LocalVideoMuted { get; set; }

        /// <summary>
        /// Seeding all three directions means a freshly built config serializes every direction
        /// key. It also means JSON lacking those keys still parses to "sendrecv".
        /// </summary>
        internal ConnectionConfig() {
            AudioDirection = "sendrecv";
            VideoDirection = "sendrecv";
            DataDirection = "sendrecv";
        }

        /// <summary>
        /// Local flags map to the send half of a direction and Remote flags to the receive half.
        /// Audio, video and data each read and rewrite only their own string.
        /// </summary>
        public bool LocalAudioDisabled {
            get {
                return StreamDirectionHelper.IsSendDisabled(AudioDirection);
            }
            // The setter replaces AudioDirection with the string returned by the helper, so it
            // affects RemoteAudioDisabled only as far as that returned string does.
            set {
                AudioDirection = StreamDirectionHelper.SetSendDisabled(AudioDirection, value);
            }
        }

        public bool LocalVideoDisabled {
            get {
                return StreamDirectionHelper.IsSendDisabled(VideoDirection);
            }
            set {
                VideoDirection = StreamDirectionHelper.SetSendDisabled(VideoDirection, value);
            }
        }

        public bool LocalDataDisabled {
            get {
                return StreamDirectionHelper.IsSendDisabled(DataDirection);
            }
            set {
                DataDirection = StreamDirectionHelper.SetSendDisabled(DataDirection, value);
            }
        }

        /// <summary>
        /// Reads the receive half of the same AudioDirection string that LocalAudioDisabled reads
        /// the send half of.
        /// </summary>
        public bool RemoteAudioDisabled {
            get {
                return StreamDirectionHelper.IsReceiveDisabled(AudioDirection);
            }
            set {
                AudioDirection = StreamDirectionHelper.SetReceiveDisabled(AudioDirection, value);
            }
        }

        public bool RemoteVideoDisabled {
            get {
                return StreamDirectionHelper.IsReceiveDisabled(VideoDirection);
            }
            set {
                VideoDirection = StreamDirectionHelper.SetReceiveDisabled(VideoDirection, value);
            }
        }

        public bool RemoteDataDisabled {
            get {
                return StreamDirectionHelper.IsReceiveDisabled(DataDirection);
            }
            set {
                DataDirection = StreamDirectionHelper.SetReceiveDisabled(DataDirection, value);
            }
        }

        /// <summary>
        /// Assigning a direction directly changes what the matching Local and Remote Disabled
        /// properties report, because they are computed from it.
        /// </summary>
        public string AudioDirection { get; set; }

        public string VideoDirection { get; set; }

        public string DataDirection { get; set; }

        public string Tag { get; set; }

        public EncodingInfo RemoteAudioEncoding { get; set; }

        public EncodingInfo RemoteVideoEncoding { get; set; }

        /// <summary>
        /// Convert this connection configuration to JSON format.
        /// </summary>
        /// <returns>A JSON string.</returns>
        public virtual string ToJson() {
            return ToJson(this);
        }

        /// <summary>
        /// Convert a connection configuration to a JSON string.
        /// </summary>
        /// <param name="connectionConfig">The connection config.</param>
        public static string ToJson(ConnectionConfig connectionConfig) {
            return JsonSerializer.SerializeObject(connectionConfig, delegate (ConnectionConfig config, Dictionary<string, string> dict) {
                // Mute flags are written only when true, so false is represented by an absent key.
                // FromJson then leaves it at false.
                if (config.LocalAudioMuted) {
                    dict["localAudioMuted"] = JsonSerializer.SerializeBoolean(config.LocalAudioMuted);
                }
                if (config.LocalVideoMuted) {
                    dict["localVideoMuted"] = JsonSerializer.SerializeBoolean(config.LocalVideoMuted);
                }
                // A direction set to null by a caller or by FromJson is omitted from the output.
                if (config.AudioDirection != null) {
                    dict["audioDirection"] = JsonSerializer.SerializeString(config.AudioDirection);
                }
                if (config.VideoDirection != null) {
                    dict["videoDirection"] = JsonSerializer.SerializeString(config.VideoDirection);
                }
                if (config.DataDirection != null) {
                    dict["dataDirection"] = JsonSerializer.SerializeString(config.DataDirection);
                }
                if (config.Tag != null) {
                    dict["tag"] = JsonSerializer.SerializeString(config.Tag);
                }
                // Encodings are embedded as the JSON text produced by EncodingInfo.ToJson, and
                // read back with EncodingInfo.FromJson.
                if (config.RemoteAudioEncoding != null) {
                    dict["remoteAudioEncoding"] = EncodingInfo.ToJson(config.RemoteAudioEncoding);
                }
                if (config.RemoteVideoEncoding != null) {
                    dict["remoteVideoEncoding"] = EncodingInfo.ToJson(config.RemoteVideoEncoding);
                }
            });
        }

        /// <summary>
        /// Convert a JSON string to a connection configuration.
        /// </summary>
        /// <param name="connectionConfigJson">The connection configuration JSON.</param>
        public static ConnectionConfig FromJson(string connectionConfigJson) {
            return JsonSerializer.DeserializeObject(connectionConfigJson,
                delegate () { return new ConnectionConfig(); },
                delegate (ConnectionConfig config, string key, string value) {
                    // Unknown keys are ignored, and absent keys leave the constructor defaults in
                    // place. For example, {"tag":"x"} parses to a config whose three directions
                    // are "sendrecv" and whose mute flags are false.
                    switch (key) {
                        case "localAudioMuted":
                            // If DeserializeBoolean yields null here, .Value throws
                            // InvalidOperationException.
                            config.LocalAudioMuted = JsonSerializer.DeserializeBoolean(value).Value;
                            break;
                        case "localVideoMuted":
                            config.LocalVideoMuted = JsonSerializer.DeserializeBoolean(value).Value;
                            break;
                        case "audioDirection":
                            config.AudioDirection = JsonSerializer.DeserializeString(value);
                            break;
                        case "videoDirection":
                            config.VideoDirection = JsonSerializer.DeserializeString(value);
                            break;
                        case "dataDirection":
                            config.DataDirection = JsonSerializer.DeserializeString(value);
                            break;
                        case "tag":
                            config.Tag = JsonSerializer.DeserializeString(value);
                            break;
                        case "remoteAudioEncoding":
                            config.RemoteAudioEncoding = EncodingInfo.FromJson(value);
                            break;
                        case "remoteVideoEncoding":
                            config.RemoteVideoEncoding = EncodingInfo.FromJson(value);
                            break;
                    }
                });
        }
    }
}
