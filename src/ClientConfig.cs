/*
 * Carries a client's user alias, device alias, tag and role list, and converts them to and from
 * JSON through the serializer's object callbacks. Serializing adds a key only for properties that
 * are not null. Parsing sets only the properties whose keys appear, so absent values stay null
 * after a round trip. Outside this assembly, instances come from FromJson, because the constructor
 * is internal.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// A class representing a connection configuration (user info).
    /// </summary>
    public class ClientConfig {

        public string UserAlias { get; set; }

        public string DeviceAlias { get; set; }

        public string Tag { get; set; }

        public string[] Roles { get; set; }

        /// <summary>
        /// Internal, so outside code obtains instances through FromJson rather than constructing
        /// them directly.
        /// </summary>
        internal ClientConfig() { }

        /// <summary>
        /// Convert a client configuration to JSON format.
        /// </summary>
        /// <returns>A JSON string.</returns>
        public string ToJson() {
            return ToJson(this);
        }

        /// <summary>
        /// Convert a client configuration to a JSON string.
        /// </summary>
        /// <param name="clientConfig">The client config.</param>
        public static string ToJson(ClientConfig clientConfig) {
            // Each non-null property adds one entry to the map. A config with all four properties
            // null therefore contributes no keys at all.
            return JsonSerializer.SerializeObject(clientConfig, delegate (ClientConfig config, Dictionary<string, string> dict) {
                if (config.UserAlias != null) {
                    dict["userAlias"] = JsonSerializer.SerializeString(config.UserAlias);
                }
                if (config.DeviceAlias != null) {
                    dict["deviceAlias"] = JsonSerializer.SerializeString(config.DeviceAlias);
                }
                if (config.Tag != null) {
                    dict["tag"] = JsonSerializer.SerializeString(config.Tag);
                }
                if (config.Roles != null) {
                    // Roles go through the string-array serializer, so a non-null empty array is
                    // still written, unlike a null one.
                    dict["roles"] = JsonSerializer.SerializeStringArray(config.Roles);
                }
            });
        }

        /// <summary>
        /// Convert a JSON string to a client configuration.
        /// </summary>
        /// <param name="clientConfigJson">The client configuration JSON.</param>
        public static ClientConfig FromJson(string clientConfigJson) {
            return JsonSerializer.DeserializeObject(clientConfigJson,
                delegate () { return new ClientConfig(); },
                delegate (ClientConfig config, string key, string value) {
                    // Key matching is case-sensitive C# string switching. Unrecognized keys are
                    // skipped, and the properties they would set keep their defaults.
                    switch (key) {
                        case "userAlias":
                            config.UserAlias = JsonSerializer.DeserializeString(value);
                            break;
                        case "deviceAlias":
                            config.DeviceAlias = JsonSerializer.DeserializeString(value);
                            break;
                        case "tag":
                            config.Tag = JsonSerializer.DeserializeString(value);
                            break;
                        case "roles":
                            config.Roles = JsonSerializer.DeserializeStringArray(value);
                            break;
                    }
                });
        }
    }
}
