/*
 * Handles user registration and login against ASP.NET Core Identity, with an optional LDAP
 * password check. RegisterFirstUser creates an Admin only while no users exist, and it appends
 * Identity errors to the model. LogInAsync first finds the local user. It then checks the password
 * with LDAP when the name ends with the configured domain, or with Identity otherwise. It requires
 * at least one accessible location before logging the activity and announcing the login. Error
 * text for the UI is written into the passed model, and the outcome is returned as a LoginResult.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using SyveTor.Services.LdapAuthentication;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

using static SyveTor.Middlewares.LoginMiddleware<SyveTor.Shared.Entities.ApplicationUser>;
using System.Security.Claims;

namespace SyveTor.Services;

public class LoginService(UserManager<ApplicationUser> userManager, SignInManager<ApplicationUser> signInManager, ActivityLogService activityLogService, LocationService locationService, IOptions<LdapConfiguration> ldapConfig, LdapAuthenticationService ldapAuthenticationService)
{
    private readonly UserManager<ApplicationUser> _userManager = userManager;
    private readonly SignInManager<ApplicationUser> _signInManager = signInManager;
    private readonly ActivityLogService _activityLogService = activityLogService;
    private readonly LocationService _locationService = locationService;
    private readonly IOptions<LdapConfiguration> _ldapConfig = ldapConfig;
    private readonly LdapAuthenticationService _ldapAuthenticationService = ldapAuthenticationService;

    public async Task<IdentityResult> RegisterFirstUser(Models.RegisterModel model)
    {
        // Once any user exists this refuses to run; a parameterless IdentityResult has Succeeded
        // false and no errors.
        if (_userManager.Users.Any())
        {
            return new IdentityResult();
        }

        var user = new ApplicationUser { UserName = model.Username };

        var result = await _userManager.CreateAsync(user, model.Password);
        if (!result.Succeeded)
        {
            // Each error becomes one "(Code) Description" line appended to model.Error.
            foreach (var e in result.Errors)
            {
                model.Error += $"({e.Code}) {e.Description}\n";
            }

            return result;
        }

        // The user already exists at this point, so a failed role assignment leaves a user without
        // the Admin role.
        result = await _userManager.AddToRoleAsync(user, "Admin");
        if (!result.Succeeded)
        {
            foreach (var e in result.Errors)
            {
                model.Error += $"({e.Code}) {e.Description}\n";
            }

            return result;
        }

        // Logged only after both creation and role assignment succeed.
        await _activityLogService.AddUserEntryAsync(user.UserName, Shared.Entities.Activity.Create, user.UserName);

        return result;
    }

    /// <summary>
    /// Login des angegebenen Benutzers im Blazor-Server.
    /// </summary>
    /// <param name="model">Benutzerdaten.</param>
    /// <returns>Wurde der Login erfolgreich durchgeführt?</returns>
    public async Task<LoginResult> LogInAsync(Models.LoginModel model)
    {
        // Even LDAP users need a local account, because an unknown name fails here before any
        // password check.
        var user = await _userManager.FindByNameAsync(model.Username);
        if (user is null)
        {
            model.Error = "Der Benutzername oder das Password ist falsch.";
            return new LoginResult();
        }

        // Wenn das Username nicht mit dem konfigurierten Domänennamen endet, dann wird die normale Benutzeranmeldung versucht,
        // ansonsten wird die Anmeldung gegen die Ldap-Datenbank durchgeführt.
        LoginResult result;
        // LDAP is used only when a domain name is configured and the username ends with it, for
        // example a configured "@corp" and the name "anna@corp". Every other name goes through
        // Identity.
        if (!string.IsNullOrWhiteSpace(_ldapConfig.Value.UserDomainName)
            && model.Username.EndsWith(_ldapConfig.Value.UserDomainName))
        {
            if (_ldapAuthenticationService.CheckPassword(model.Username, model.Password))
            {
                // The LDAP branch never sets IsNotAllowed, so its failures always show the
                // wrong-credentials message.
                result = new LoginResult() { Succeeded = true };
            }
            else
            {
                result = new LoginResult() { Succeeded = false };
            }
        }
        else
        {
            // Passing true for lockoutOnFailure makes failed attempts count toward Identity
            // lockout.
            var signInResult = await _signInManager.CheckPasswordSignInAsync(user, model.Password, true);
            result = new LoginResult() { Succeeded = signInResult.Succeeded, IsNotAllowed = signInResult.IsNotAllowed };
        }

        // IsNotAllowed is checked first, so its message takes precedence over the generic one.
        if (result.IsNotAllowed)
        {
            model.Error = "Der Benutzer is gesperrt.";
        }
        else if (!result.Succeeded)
        {
            model.Error = "Der Benutzername oder das Password ist falsch.";
        }

        // wenn erfolgreich angemeldet, dann Durchführung LoginMiddlewares starten
        if (result.Succeeded)
        {
            // A correct password is still rejected when the user's principal can see no locations;
            // in that case no login is logged and no key is issued.
            if (!await UserHasLocationsAsync(user))
            {
                model.Error = "Sie sind für keinen Standort berechtigt. Bitte wenden Sie sich an den Administrator.";
                result.Succeeded = false;
                return result;
            }

            await _activityLogService.AddUserEntryAsync(model.Username, Shared.Entities.Activity.Login, model.Username);

            // Login im LoginMiddleware ankündigen
            result.LoginKey = AnnounceLogin(model);
        }

        return result;
    }

    /// <summary>
    /// Builds the same claims principal a sign-in would produce, so the location query sees the
    /// user's real roles and claims.
    /// </summary>
    private async Task<bool> UserHasLocationsAsync(ApplicationUser user)
    {
        ClaimsPrincipal principal = await _signInManager.CreateUserPrincipalAsync(user);
        IEnumerable<Location> locations = await _locationService.LoadSelectAsync(principal);
        return locations.Any();
    }

    public class LoginResult
    {
        public bool Succeeded { get; set; }

        public bool IsNotAllowed { get; set; }

        /// <summary>
        /// Stays Guid.Empty unless the login succeeded and was announced.
        /// </summary>
        public Guid LoginKey { get; set; } = Guid.Empty;
    }
}
