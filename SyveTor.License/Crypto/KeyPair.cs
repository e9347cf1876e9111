/*
 * Immutable pair of Base64 key strings, built only inside this assembly by key generation.
 */
namespace SyveTor.License.Crypto
{
    public class KeyPair
    {
        public string PrivateKey { get; }
        public string PublicKey { get; }

        internal KeyPair(string privateKey, string publicKey)
        {
            PrivateKey = privateKey;
            PublicKey = publicKey;
        }
    }
}
