/*
 * The outer class only groups push notification types: DeviceInstallation is a JSON object with
 * installationId, platform, pushChannel and tags, and PushAction lists two action values.
 */
using System.Text.Json.Serialization;

namespace Jalraro.Shared.Models
{
    public class PushNotificationModels
        {
        public PushNotificationModels() { }

        public class DeviceInstallation
        {
            [JsonPropertyName("installationId")]
            public string InstallationId { get; set; }

            [JsonPropertyName("platform")]
            public string Platform { get; set; }

            [JsonPropertyName("pushChannel")]
            public string PushChannel { get; set; }

            /// <summary>
            /// Starts as an empty list, so a new instance serializes tags as [] rather than null.
            /// </summary>
            [JsonPropertyName("tags")]
            public List<string> Tags { get; set; } = new();
        }

        public enum PushAction
        {
            ActionA,
            ActionB
        }
    }
}
