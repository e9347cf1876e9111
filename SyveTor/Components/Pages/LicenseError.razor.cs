/*
 * Page at /LicenseError in the blank layout; after each render it reads the license state and
 * navigates to the root once that state is Valid.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Components.Layout;
using SyveTor.License;
using SyveTor.Shared.States;

namespace SyveTor.Components.Pages;

[Route("/LicenseError")]
[Layout(typeof(BlankLayout))]
public partial class LicenseError
{
    [Inject]
    private LicenseStateProvider State { get; set; }
    [Inject]
    private NavigationManager Nav { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        if (State.State is LicenseState.Valid or LicenseState.Valid)
            Nav.NavigateTo("/", false, false);
    }
}
