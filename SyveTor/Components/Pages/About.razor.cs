/*
 * Backs the /about page, which requires an authenticated user, with injected host environment,
 * license state and a string localizer.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using SyveTor.Components.Layout;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Shared.States;

namespace SyveTor.Components.Pages;

[Route("/about")]
[Authorize]
public partial class About
{
    [Inject]
    private IHostEnvironment HostEnvironment { get; set; }
    [Inject]
    private LicenseStateProvider LicenseStateProvider { get; set; }

    /// <summary>
    /// The localizer is typed on App, so strings resolve from the resources tied to App.
    /// </summary>
    [Inject]
    private IStringLocalizer<App> Locale { get; set; }
}
