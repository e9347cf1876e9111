/*
 * Bound LDAP options; only Path is read, as the server identifier for binding.
 */
namespace SyveTor.Services.LdapAuthentication
{
    public class LdapConfiguration
    {
        public string Path { get; set; } = "";
        public string UserDomainName { get; set; } = "";
    }
}
