/*
 * Writes a MailKit client's protocol traffic to a Microsoft.Extensions.Logging logger: connections
 * at information level, and client and server bytes at trace level as trimmed UTF-8 text.
 */
using MailKit;
using Microsoft.Extensions.Logging;
using System.Text;

namespace SyveTor.Services.Helpers
{
    class MailKitProtocolLogger : IProtocolLogger
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Initialised with default! and so null until something assigns it; the null-conditional
        /// call in LogClient tolerates that.
        /// </summary>
        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; } = default!;

        public MailKitProtocolLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Dispose()
        {
        }

        public void LogConnect(Uri uri) =>
            _logger.LogInformation("IMAP-Client -> Connected to {m}", uri);
        
        public void LogClient(byte[] buffer, int offset, int count)
        {
            // Returns before any decoding or copying when trace is off, because traffic is only
            // written at trace level.
            if (!_logger.IsEnabled(LogLevel.Trace)) return;

            var secrets = AuthenticationSecretDetector?.DetectSecrets(buffer, offset, count);
            if (secrets != null && secrets.Count > 0)
            {
                // Secrets are masked in a copy so the caller's buffer is left unchanged. Indexes
                // are shifted by offset into the zero-based copy: with offset 10, a secret
                // starting at 15 with length 3 masks copy[5] to copy[7].
                var copy = new byte[count];
                Buffer.BlockCopy(buffer, offset, copy, 0, count);
                foreach (var secret in secrets)
                    for (int i = secret.StartIndex; i < secret.StartIndex + secret.Length; i++)
                        copy[i - offset] = (byte)'*';
                buffer = copy;
                offset = 0;
            }

            _logger.LogTrace("IMAP-Client -> [{m}]", Encoding.UTF8.GetString(buffer, offset, count).Trim());
        }

        public void LogServer(byte[] buffer, int offset, int count)
        {
            if (!_logger.IsEnabled(LogLevel.Trace)) return;

            _logger.LogTrace("IMAP-Server -> [{m}]", Encoding.UTF8.GetString(buffer, offset, count).Trim());
        }
    }
}
