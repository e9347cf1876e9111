/*
 * Writes and reads signed license files. SaveLicense serializes a locked license to JSON,
 * Base64-encodes the UTF-8 text and signs that Base64 string. It then writes the string and the
 * signature into an indented LicenseWrapper file. LoadLicense reverses this and checks the
 * signature before decoding anything, so the public key must pair with the private key and pass
 * phrase used when saving.
 */
using System;
using System.IO;
using System.Text;
using FluentValidation;
using Newtonsoft.Json;
using SyveTor.License.Crypto;

namespace SyveTor.License
{
    public sealed class LicenseManager
    {
        private static readonly Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// These settings apply to the inner license JSON: unknown properties are skipped when
        /// reading, members at their default value are left out when writing, and DateTime values
        /// are converted to UTC.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        /// <summary>
        /// Saves the license to file.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="CryptographicException"></exception>
        /// <exception cref="IOException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        public static void SaveLicense(
            string path,
            IAppLicense license,
            string privateKey,
            string passPhrase)
        {
            var licenseWrapper = new LicenseWrapper();

            // For AppLicense, a locked license is one that passed LicenseValidator in Lock.
            if (!license.IsLocked)
                throw new InvalidOperationException("The license is not finalized and cannot be saved!");

            // SerialNumber and Version are copied into the envelope as plain text and are not
            // covered by the signature; only the License string is signed.
            licenseWrapper.SerialNumber = license.SerialNumber;
            licenseWrapper.Version = license.Version;

            var licenseAsJson = JsonConvert.SerializeObject(license, JsonSettings);
            // The JSON text is UTF-8 encoded and then Base64-encoded, and that Base64 text, not
            // the JSON, is what gets signed, which satisfies SignLicense's Base64 check.
            var licenseData = Convert.ToBase64String(Encoding.GetBytes(licenseAsJson));
            licenseWrapper.License = licenseData;

            if (licenseWrapper.License == null)
                throw new InvalidDataException("The supplied data is invalid. The license data is missing.");

            licenseWrapper.Signature = CryptoManager.SignLicense(privateKey, passPhrase, licenseWrapper.License);

            if (licenseWrapper.Signature == null)
                throw new InvalidDataException("The supplied data is invalid. The signature data is missing.");

            var templateAsJson = JsonConvert.SerializeObject(licenseWrapper, LicenseWrapper.JsonSettings);
            // Any existing file at path is overwritten.
            File.WriteAllText(path, templateAsJson, Encoding);
        }


        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ValidationException"></exception>
        /// <exception cref="CryptographicException"></exception>
        /// <exception cref="IOException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        /// <exception cref="JsonSerializationException"></exception>
        public static IAppLicense LoadLicense(string path, string publicKey)
        {
            var licenseAsJson = File.ReadAllText(path, Encoding);
            var licenseWrapper = JsonConvert.DeserializeObject<LicenseWrapper>(licenseAsJson, LicenseWrapper.JsonSettings);

            // A file holding a JSON null deserializes to null, hence the null-conditional check.
            if (licenseWrapper?.License == null)
                throw new InvalidDataException("The supplied data is invalid. The license data is missing.");
            if (licenseWrapper.Signature == null)
                throw new InvalidDataException("The supplied data is invalid. The signature data is missing.");

            // A mismatched signature throws FluentValidation's ValidationException rather than
            // returning a result.
            if (!CryptoManager.VerifyLicense(publicKey, licenseWrapper.License, licenseWrapper.Signature))
                throw new ValidationException("The license signature could not be validated!");

            var licenseAsBytes = Convert.FromBase64String(licenseWrapper.License);
            // The signed JSON is read with the lenient inner settings, so extra properties in it
            // are ignored.
            var template = JsonConvert.DeserializeObject<AppLicense>(Encoding.GetString(licenseAsBytes), JsonSettings);

            if (template == null)
                throw new InvalidDataException("The supplied data is invalid. The license could not be constructed.");

            return template;
        }



        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="CryptographicException"></exception>
        /// <exception cref="IOException"></exception>
        public static KeyPair GenerateKeyPair(string passPhrase)
        {
            return CryptoManager.GenerateKeyPair(passPhrase);
        }
    }
}
