/*
 * Registers the user and role services for dependency injection and turns every permission claim
 * in ClaimService.RoleClaims into a named authorization policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace SyveTor.Services.Authorization;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAuthorizationServices(this IServiceCollection services)
    {
        // Registered as transient, so each resolve builds a new instance.
        services.AddTransient<UserService>();
        services.AddTransient<RoleService>();

        return services;
    }

    public static AuthorizationOptions AddApplicationPolicies(this AuthorizationOptions options)
    {
        foreach (var claim in ClaimService.RoleClaims)
        {
            // The policy is named after the claim value and requires a "Permission" claim with
            // that value.
            options.AddPolicy(claim.Value, p => p.RequireClaim("Permission", claim.Value));
        }

        return options;
    }
}
