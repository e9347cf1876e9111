/*
 * Outer JSON envelope of a license file, holding the Base64 license JSON, its signature, and plain
 * copies of serial number and version.
 */
using Newtonsoft.Json;

namespace SyveTor.License
{
    internal sealed class LicenseWrapper
    {
        /// <summary>
        /// Reading is strict: unknown properties throw, and any nesting beyond the flat envelope
        /// fails the depth limit.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Error,
            Formatting = Formatting.Indented,
            MaxDepth = 1,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        public string SerialNumber { get; set; }

        public string Version { get; set; }

        public string License { get; set; }

        public string Signature { get; set; }
    }
}
