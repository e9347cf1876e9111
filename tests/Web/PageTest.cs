using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Services.Authorization;

namespace SyveTor.Tests.Web;

/// <summary>
/// Renders the program's pages with bUnit on the services Startup registers (TestApp), signed in as an
/// administrator, behind the test's own licence.
/// </summary>
public abstract class PageTest : BunitContext
{
    protected readonly TestApp App = TestApp.Shared;

    protected PageTest()
    {
        App.SetLicense();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var auth = AddAuthorization();
        auth.SetAuthorized("admin");
        auth.SetRoles("Admin");
        auth.SetClaims(ClaimService.RoleClaims.ToArray());
        auth.SetPolicies(ClaimService.RoleClaims.Select(c => c.Value).ToArray());
        // The program's services in this scope see the same signed-in user as the page.
        var scope = App.Services.CreateScope().ServiceProvider;
        ((IHostEnvironmentAuthenticationStateProvider)scope.GetRequiredService<AuthenticationStateProvider>())
            .SetAuthenticationState(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(
                [new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "Admin"), .. ClaimService.RoleClaims], "test")))));
        Services.AddFallbackServiceProvider(scope);
        // OwningComponentBase opens its own scope from bUnit's provider, which doesn't reach the program's
        // services: the ones such pages own come from the program's scope.
        Services.AddScoped(_ => scope.GetRequiredService<ApplicationDbContext>());
        Services.AddScoped(_ => scope.GetRequiredService<ApiTokenService>());
        Services.AddScoped(_ => scope.GetRequiredService<BadgeService>());
        Services.AddScoped(_ => scope.GetRequiredService<UserService>());
    }
}
