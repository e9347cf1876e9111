/*
 * Manages Identity roles and their claims through RoleManager. It creates a fixed set of role
 * names, grants permission claims taken from ClaimService.RoleClaims, and adds, removes or reads
 * single role claims. The name-based overloads look the role up with FindByNameAsync and pass it
 * to the role-based overload; they throw when the name is unknown. Adds first check the claims the
 * role already has, so repeating a call changes nothing. Failed Identity results are logged, not
 * thrown. AddDefaultAdminRoleClaims throws unless the Admin role exists, and AddDefaultRoles is
 * what creates that role.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using SyveTor.Shared.Entities;
using System.Security.Claims;

namespace SyveTor.Services.Authorization;

public sealed class RoleService
{
    /// <summary>
    /// Role names that AddDefaultRoles creates; ADMIN_ROLE_NAME is one of them.
    /// </summary>
    private static readonly IEnumerable<string> DefaultRoles = ["Admin", "Superuser", "User", "Api"];
    private readonly RoleManager<ApplicationRole> _roleManager;
    private readonly ILogger<RoleService> _logger;
    private const string ADMIN_ROLE_NAME = "Admin";

    public RoleService(RoleManager<ApplicationRole> roleManager,
        ILogger<RoleService> logger)
    {
        _roleManager = roleManager;
        _logger = logger;
    }

    /// <summary>
    /// Grants the Admin role every permission claim in ClaimService.RoleClaims; values it already
    /// holds are skipped, so repeated runs add nothing.
    /// </summary>
    public async Task AddDefaultAdminRoleClaims()
    {
        await AddPermissionClaimsToRole(ADMIN_ROLE_NAME, ClaimService.RoleClaims.Select(c => c.Value));
    }

    /// <summary>
    /// claims holds claim values only; each value is looked up in ClaimService.RoleClaims to get
    /// the full claim, including its type.
    /// </summary>
    public async Task AddPermissionClaimsToRole(string roleName, IEnumerable<string> claims)
    {
        var role = await _roleManager.FindByNameAsync(roleName)
            ?? throw new InvalidOperationException($"The role with the name '{roleName}' is missing!");
        // This is read once before the loop, so a value listed twice in claims passes the
        // duplicate check both times and reaches AddClaimAsync twice.
        var currentClaims = await _roleManager.GetClaimsAsync(role);

        foreach (var value in claims)
        {
            // Matching uses the value alone, and the first known claim with that value is used.
            var claim = ClaimService.RoleClaims.FirstOrDefault(p => p.Value == value);

            if (claim == null)
            {
                _logger.LogError("The claim '{claim}' is not known, skipping.", value);
                continue;
            }

            // A claim counts as present only if both type and value match.
            if (currentClaims.Any(x => x.Type == claim.Type && x.Value == claim.Value))
                continue;

            var result = await _roleManager.AddClaimAsync(role, claim);

            // A failed add is logged and the loop moves on to the next value.
            if (!result.Succeeded)
            {
                var errors = string.Join(", ", result.Errors.Select(x => x.Description));
                _logger.LogError("Unable to add Claim '{claim}' to Role '{role}', skipping. Errors: {errors}", claim.Value, roleName, errors);
            }
            else
            {
                _logger.LogInformation("Added Claim '{claim}' to Role '{role}'.", claim.Value, roleName);
            }
        }
    }

    /// <summary>
    /// Accepts any claim type and value, not only those in ClaimService.RoleClaims, and returns
    /// early if the role already holds that exact pair.
    /// </summary>
    public async Task AddClaimToRoleAsync(ApplicationRole role, string claimType, string claimValue)
    {
        var currentClaims = await _roleManager.GetClaimsAsync(role);

        if (currentClaims.Any(x => x.Type == claimType && x.Value == claimValue))
            return;

        var claim = new Claim(claimType, claimValue);
        var result = await _roleManager.AddClaimAsync(role, claim);

        if (!result.Succeeded)
        {
            var errors = string.Join(", ", result.Errors.Select(x => x.Description));
            _logger.LogError("Unable to add Claim '{claim}' to Role '{role}', skipping. Errors: {errors}", claim.Value, role.Name, errors);
        }
        else
        {
            _logger.LogInformation("Added Claim '{claim}' to Role '{role}'.", claim.Value, role.Name);
        }
    }

    public async Task AddClaimToRoleAsync(string roleName, string claimType, string claimValue)
    {
        var role = await _roleManager.FindByNameAsync(roleName)
            ?? throw new InvalidOperationException($"The role with the name '{roleName}' is missing!");
        await AddClaimToRoleAsync(role, claimType, claimValue);
    }

    /// <summary>
    /// No check runs before removing; a failure is only logged.
    /// </summary>
    public async Task RemoveClaimFromRoleAsync(ApplicationRole role, string claimType, string claimValue)
    {
        var claim = new Claim(claimType, claimValue);
        var result = await _roleManager.RemoveClaimAsync(role, claim);

        if (!result.Succeeded)
        {
            var errors = string.Join(", ", result.Errors.Select(x => x.Description));
            _logger.LogError("Unable to remove Claim '{claim}' from Role '{role}', skipping. Errors: {errors}", claim.Value, role.Name, errors);
        }
        else
        {
            _logger.LogInformation("Removed Claim '{claim}' from Role '{role}'.", claim.Value, role.Name);
        }
    }

    public async Task RemoveClaimFromRoleAsync(string roleName, string claimType, string claimValue)
    {
        // Unlike the add overloads, this throws a plain Exception for an unknown name.
        var role = await _roleManager.FindByNameAsync(roleName)
            ?? throw new Exception($"Role '{roleName}' not found.");
        await RemoveClaimFromRoleAsync(role, claimType, claimValue);
    }

    /// <summary>
    /// Creates whichever of the four default roles is missing. Existing roles are left untouched,
    /// and a failed create is logged before the loop moves to the next name.
    /// </summary>
    public async Task AddDefaultRoles()
    {
        foreach (var roleName in DefaultRoles)
        {
            var role = await _roleManager.FindByNameAsync(roleName);

            if (role == null)
            {
                role = new ApplicationRole() { Name = roleName };
                var res = await _roleManager.CreateAsync(role);

                if (!res.Succeeded)
                {
                    var errors = string.Join(", ", res.Errors.Select(x => x.Description));
                    _logger.LogError("Could not add role '{role}'. Errors: {errors}", roleName, errors);
                    continue;
                }

                _logger.LogInformation("Added role '{role}'.", roleName);
            }
        }
    }

    /// <summary>
    /// Reads the role's claims and converts them with ClaimService.ToApplicationRoleClaims.
    /// </summary>
    public async Task<IEnumerable<ApplicationRoleClaim>> GetClaimsAsync(ApplicationRole role)
    {
        var claims = await _roleManager.GetClaimsAsync(role);

        return ClaimService.ToApplicationRoleClaims(claims);
    }

    public Task<ApplicationRole?> GetByNameAsync(string roleName)
    {
        return _roleManager.FindByNameAsync(roleName);
    }
}
