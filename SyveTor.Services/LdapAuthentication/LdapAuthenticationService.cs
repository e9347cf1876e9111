/*
 * Checks a user's password by attempting a basic-auth bind against the configured LDAP server; a
 * successful bind means the credentials are accepted. Every failure is reported as false, whether
 * the password is wrong or the server cannot be reached, and only LDAP exceptions are logged.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;

namespace SyveTor.Services.LdapAuthentication
{
    public class LdapAuthenticationService
    {
        private readonly LdapConfiguration _configuration;
        private readonly ILogger<LdapAuthenticationService> _logger;

        public LdapAuthenticationService(IOptions<LdapConfiguration> config, ILogger<LdapAuthenticationService> logger)
        {

            _logger = logger;
            _configuration = config.Value;
        }

        public bool CheckPassword(string userName, string password)
        {
            // An empty password is rejected up front, because a simple bind with an empty password
            // is an unauthenticated bind and can succeed without checking anything.
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            try
            {
                using var ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(_configuration.Path));
                ldapConnection.Credential = new NetworkCredential(userName, password);
                ldapConnection.AuthType = AuthType.Basic;
                ldapConnection.Bind();

                return true;
            }
            catch (LdapException ex)
            {
                _logger.LogError("Error while authenticating via LDAP: {m}", ex.Message);
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
