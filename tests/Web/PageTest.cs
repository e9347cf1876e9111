using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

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
        auth.SetClaims(SyveTor.Services.Authorization.ClaimService.RoleClaims.ToArray());
        Services.AddFallbackServiceProvider(App.Services.CreateScope().ServiceProvider);
    }
}
