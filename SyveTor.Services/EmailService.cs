/*
 * Keeps one process-wide IMAP client and one SMTP client connected with the current mail settings.
 * The constructor opens a DI scope, reads both settings objects from SettingsService and
 * subscribes to its static SettingsChanged event. When settings change, the handler swaps in the
 * new values and drops any open connection, so the next connect call uses the new server and
 * credentials. Each connect call only does what is still missing, connecting and then
 * authenticating. Dispose must be called to release the scope and unsubscribe from the event.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Services
{
    public class EmailService : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Static, so every EmailService instance shares this one connection and its connected and
        /// authenticated state.
        /// </summary>
        private static readonly ImapClient ImapClientInstance = new ImapClient();

        private static readonly SmtpClient SmtpClientInstance = new SmtpClient();

        private readonly ILogger _logger;

        /// <summary>
        /// Held for the service's lifetime so that services resolved from it stay usable, and
        /// released in Dispose.
        /// </summary>
        private readonly IServiceScope _serviceScope;

        private Settings<ImapSettings> _icsSettings;

        private Settings<SmtpSettings> _smtpSettings;

        #endregion Private Fields

        #region Public Constructors

        public EmailService(ILogger<MailKit.MailService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceScope = serviceProvider.CreateScope();
            var settingsService = _serviceScope.ServiceProvider.GetRequiredService<SettingsService>();
            _smtpSettings = settingsService.GetSettings<SmtpSettings>();
            _icsSettings = settingsService.GetSettings<ImapSettings>();
            // The event is static, so without the unsubscribe in Dispose this instance would keep
            // receiving settings changes.
            SettingsService.SettingsChanged += this.SettingsChanged;
        }

        #endregion Public Constructors

        #region Public Properties

        public IImapClient ImapClient => ImapClientInstance;

        public ISmtpClient SmtpClient => SmtpClientInstance;

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Clears the old connection so it cannot stay open with stale settings. Changes to any
        /// other settings type match neither case and are ignored.
        /// </summary>
        private void SettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            switch (e.Settings)
            {
                case Settings<ImapSettings> icsSettings:
                    _icsSettings = icsSettings;
                    if (ImapClientInstance.IsConnected)
                    {
                        ImapClientInstance.Disconnect(true);
                    }
                    break;

                case Settings<SmtpSettings> smtpSettings:
                    _smtpSettings = smtpSettings;
                    if (SmtpClientInstance.IsConnected)
                    {
                        SmtpClientInstance.Disconnect(true);
                    }
                    break;
            }
        }

        #endregion Private Methods

        #region Public Methods

        public async Task<bool> ConnectImapClientAsync(CancellationToken ct)
        {
            return await this.InternalConnectImapClientAsync(ct);
        }

        public async Task<bool> ConnectSmtpClientAsync(CancellationToken ct)
        {
            return await this.InternalConnectSmtpClientAsync(ct);
        }

        public void Dispose()
        {
            _serviceScope?.Dispose();
            SettingsService.SettingsChanged -= SettingsChanged;
        }

        #endregion Public Methods

        #region Private Methods

        private async Task<bool> InternalConnectImapClientAsync(CancellationToken ct)
        {
            try
            {
                if (!ImapClientInstance.IsConnected)
                    await ImapClientInstance.ConnectAsync(_icsSettings.Value.IcsImapServer?.Trim(), _icsSettings.Value.IcsImapPort, _icsSettings.Value.IcsEnableSsl, ct);
                // Runs even when the client was already connected, so a connection left
                // unauthenticated is completed here. With IcsNoAuth set, the connection is used
                // without logging in.
                if (!_icsSettings.Value.IcsNoAuth && !ImapClientInstance.IsAuthenticated)
                {
                    // Removing XOAUTH keeps MailKit from choosing that mechanism, so the user name
                    // and password below are used.
                    ImapClientInstance.AuthenticationMechanisms.Remove("XOAUTH");
                    await ImapClientInstance.AuthenticateAsync(_icsSettings.Value.IcsUser, _icsSettings.Value.IcsPass, ct);
                }
            }
            catch (Exception ex)
            {
                // Disconnects after a failed connect or login, so the next call starts again from
                // a fresh connection.
                await ImapClientInstance.DisconnectAsync(true, ct);

                _logger.LogError(ex, "Error while connecting to IMAP Server.");
                // Rethrowing means callers never get false. The method either returns true or
                // throws.
                throw;
            }
            return true;
        }

        private async Task<bool> InternalConnectSmtpClientAsync(CancellationToken ct)
        {
            try
            {
                if (!SmtpClientInstance.IsConnected)
                    await SmtpClientInstance.ConnectAsync(_smtpSettings.Value.SmtpServer?.Trim(), _smtpSettings.Value.SmtpPort, _smtpSettings.Value.EnableSsl, ct);
                // Mirrors the IMAP path, using the SMTP settings' NoAuth, User and Pass.
                if (!_smtpSettings.Value.NoAuth && !SmtpClientInstance.IsAuthenticated)
                {
                    SmtpClientInstance.AuthenticationMechanisms.Remove("XOAUTH");
                    await SmtpClientInstance.AuthenticateAsync(_smtpSettings.Value.User, _smtpSettings.Value.Pass, ct);
                }
            }
            catch (Exception ex)
            {
                await SmtpClientInstance.DisconnectAsync(true, ct);
                _logger.LogError(ex, "Error while connecting to SMTP Server.");
                throw;
            }
            return true;
        }

        #endregion Private Methods
    }
}
