/*
 * Signs and verifies license text with ECDSA over SHA-512, and creates key pairs for it. Keys
 * travel as Base64 strings: the private key as a pass-phrase-encrypted PKCS#8 blob and the public
 * key as SubjectPublicKeyInfo. SignLicense and VerifyLicense check that their inputs are Base64.
 * They then sign or verify the UTF-8 bytes of the content string itself, not its decoded bytes, so
 * both sides must use the identical string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SyveTor.License.Crypto
{
    internal sealed class CryptoManager
    {
        #region public methods

        /// <summary>
        /// Returns false when the signature does not match the content. A key or signature that is
        /// not Base64 raises ArgumentException instead, and undecodable key bytes surface from the
        /// import as CryptographicException.
        /// </summary>
        public static bool VerifyLicense(
            [NotNull]
            string publicKey,
            [NotNull]
            string content,
            [NotNull]
            string signature)
        {
            if (!IsBase64String(publicKey))
                throw new ArgumentException("The public key has to be a BASE64 encoded string.", nameof(publicKey));
            if (!IsBase64String(signature))
                throw new ArgumentException("The signature has to be a BASE64 encoded string.", nameof(signature));

            var signatureToVerify = Convert.FromBase64String(signature);
            return VerifySignature(Encoding.UTF8.GetBytes(content), signatureToVerify, publicKey);
        }

        /// <summary>
        /// The content must itself be Base64, as LicenseManager supplies it. A wrong pass phrase
        /// surfaces as CryptographicException from the private key import.
        /// </summary>
        public static string SignLicense(
            [NotNull]
            string privateKey,
            [NotNull]
            string passPhrase,
            [NotNull]
            string content)
        {
            if (!IsBase64String(privateKey))
                throw new ArgumentException("The private key has to be a BASE64 encoded string.", nameof(privateKey));
            if (!IsBase64String(content))
                throw new ArgumentException("The content has to be a BASE64 encoded string.", nameof(content));

            var signature = Sign(Encoding.UTF8.GetBytes(content), privateKey, passPhrase);
            return Convert.ToBase64String(signature);
        }

        private static byte[] Sign(
            [NotNull]
            byte[] documentToSign,
            [NotNull]
            string privateKey,
            [NotNull]
            string passPhrase)
        {
            if (!IsBase64String(privateKey))
                throw new ArgumentException("The private key has to be a BASE64 encoded string.", nameof(privateKey));

            var signAlg = CreateSignAlgorithm();
            // The discarded out value is the count of bytes read from the key blob.
            signAlg.ImportEncryptedPkcs8PrivateKey(passPhrase, Convert.FromBase64String(privateKey), out _);
            var signature = signAlg.SignData(documentToSign, HashAlgorithmName.SHA512);

            return signature;
        }

        private static bool VerifySignature(
            [NotNull]
            byte[] documentToSign,
            [NotNull]
            byte[] signature,
            [NotNull]
            string publicKey)
        {
            if (!IsBase64String(publicKey))
                throw new ArgumentException("The public key has to be a BASE64 encoded string.", nameof(publicKey));

            var dsa = CreateSignAlgorithm();
            dsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            return dsa.VerifyData(documentToSign, signature, HashAlgorithmName.SHA512);
        }

        /// <summary>
        /// Each call creates a fresh key. The pass phrase only encrypts the exported private key,
        /// and SignLicense needs it again.
        /// </summary>
        public static KeyPair GenerateKeyPair([NotNull] string passPhrase)
        {
            var keyAlgorithm = CreateSignAlgorithm();
            var privateKey = ToEncryptedPrivateKeyString(keyAlgorithm, passPhrase);
            var publicKey = ToPublicKeyString(keyAlgorithm);
            return new KeyPair(privateKey, publicKey);
        }

        private static string ToEncryptedPrivateKeyString(
            [NotNull] AsymmetricAlgorithm algorithm,
            [NotNull] string passPhrase)
        {
            // The private key is encrypted with AES-256-CBC under a key derived with PBKDF2 over
            // SHA-256 in 100000 iterations; importing it needs the same pass phrase.
            var pbeParameters = new PbeParameters(
                PbeEncryptionAlgorithm.Aes256Cbc,
                HashAlgorithmName.SHA256,
                100000);
            
            return Convert.ToBase64String(algorithm.ExportEncryptedPkcs8PrivateKey(passPhrase, pbeParameters));
        }

        /// <summary>
        ///     Returns the public key in a string value.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        private static string ToPublicKeyString([NotNull] AsymmetricAlgorithm algorithm)
        {
            return Convert.ToBase64String(algorithm.ExportSubjectPublicKeyInfo());
        }

        #endregion


        #region private services

        /// <summary>
        ///     Create a new ECDSA algorithm. Throws an exception if the algorithm could not be created.
        /// </summary>
        /// <exception cref="CryptographicException"></exception>
        private static ECDsa CreateSignAlgorithm()
        {
            return ECDsa.Create() ?? throw new CryptographicException("The cryptographic algorithm could not be constructed!");
        }

        /// <summary>
        ///     Checks if the given string is a base64 encoded convert.
        /// </summary>
        public static bool IsBase64String([NotNull] string value)
        {
            // The string needs a length divisible by 4 and at least one non-padding character, so
            // an empty string returns false; a 4-character run of letters passes, while 3 letters
            // fail on length.
            return value.Length % 4 == 0 && Regex.IsMatch(value, @"^[a-zA-z\d\/\+]+={0,3}$");
        }

        #endregion
    }
}
