/*
 * Shows the signed-in user's profile at /Account/Profile. OnInitializedAsync reads the login name
 * from the authentication state and loads the matching user through UserService. The render tree
 * then shows one of three states: a spinner while loading, an error alert if no user was found, or
 * a card with read-only account fields, a theme selector, permission badges and action buttons.
 * The password change dialog is rendered inside the card with the user service cascaded to it, and
 * the change-password button opens it through the captured component reference.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Services.Authorization;
using SyveTor.Shared.TransferObjects;
using System.Security.Claims;
using UserService = SyveTor.Services.Authorization.UserService;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/Account/Profile")]
public class ProfilePage : ComponentBase
{
    /// <summary>
    /// Stays null when the login name is empty or the lookup returns null; together with _loaded
    /// this picks which branch BuildRenderTree renders.
    /// </summary>
    private UserDto? _user;
    private UserChangePasswordDialog _dialog = null!;
    private ClaimsPrincipal _principal = null!;
    /// <summary>
    /// Separates 'still loading' from 'loaded but no user'; it is set after the lookup whether or
    /// not a user was found.
    /// </summary>
    private bool _loaded;

    [Inject]
    protected UserService Service { get; set; } = null!;

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        _principal = state.User;
        
        // If the name is null or empty, no lookup is made and _user stays null, so the page ends
        // in the error alert.
        var loginName = _principal.Identity?.Name;
        if (!string.IsNullOrEmpty(loginName))
        {
            _user = await Service.GetUserAsync(loginName);
        }
        
        _loaded = true;
    }

    private void ShowChangePassword()
    {
        // _dialog is only captured in the branch that renders when _user is set, so this guard
        // also keeps _dialog from being used before it exists.
        if (_user is null) return;
        // The task from Show is not awaited, so this method returns without waiting for the
        // dialog; InvokeAsync then queues a re-render on the component's dispatcher.
        _dialog.Show().ConfigureAwait(false);
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", "Profil");
        builder.CloseComponent();

        // Until OnInitializedAsync finishes, both _user and _loaded are unset and the method falls
        // through to the spinner at the end.
        if (_user is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card shadow-sm");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-6");
            builder.AddMarkupContent(10, "<label for=\"UN\">Login</label>\r\n                    ");
            builder.OpenComponent<DxTextBox>(11);
            builder.AddComponentParameter(12, "Id", "UN");
            builder.AddComponentParameter(13, "Text", _user.UserName);
            builder.AddComponentParameter(14, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n                ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-6");
            builder.AddMarkupContent(18, "<label for=\"RN\">Rolle</label>\r\n                    ");
            builder.OpenComponent<DxTextBox>(19);
            builder.AddComponentParameter(20, "Id", "RN");
            builder.AddComponentParameter(21, "Text", _user.RoleName);
            builder.AddComponentParameter(22, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n                ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-6");
            builder.AddMarkupContent(26, "<label for=\"NA\">Name</label>\r\n                    ");
            builder.OpenComponent<DxTextBox>(27);
            builder.AddComponentParameter(28, "Id", "NA");
            builder.AddComponentParameter(29, "Text", _user.Name);
            builder.AddComponentParameter(30, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n\r\n                ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col-6");
            builder.AddMarkupContent(34, "<label>Theme</label>\r\n                    ");
            builder.OpenComponent<ThemeSelector>(35);
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the row opened above; the card-body stays open for the permission badges.
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\r\n            ");
            builder.AddMarkupContent(37, "<label>Rechte</label>\r\n            ");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-flex gap-3 flex-wrap small");
            // Only claims of type "Permission" become badges; every badge shares sequence number
            // 40 because they all come from the same place in the loop.
            foreach (var claim in _principal.Claims)
            {
                if (claim.Type != "Permission") continue;
                builder.OpenComponent<ClaimBadge>(40);
                builder.AddComponentParameter(41, "Claim", claim);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Closes the card-body; the card itself stays open until after the dialog.
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\r\n        ");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "card-footer");

            builder.OpenComponent<DxButton>(45);
            builder.AddComponentParameter(46, "RenderStyle", ButtonRenderStyle.Secondary);
            builder.AddComponentParameter(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowChangePassword));
            builder.AddAttribute(48, "ChildContent", (RenderFragment<RenderFragment>)(context => content =>
                content.AddMarkupContent(49, "<span class=\"fas fa-key btn-icon\"></span>Passwort ändern\r\n            ")));
            builder.CloseComponent();
            builder.AddMarkupContent(50, "\r\n            ");

            builder.OpenComponent<DxButton>(51);
            builder.AddComponentParameter(52, "RenderStyle", ButtonRenderStyle.Danger);
            // forceLoad true makes the browser perform a full page load of the logout URL instead
            // of client-side routing.
            builder.AddComponentParameter(53, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/Account/Logout", true)));
            builder.AddAttribute(54, "ChildContent", (RenderFragment<RenderFragment>)(context => content =>
                content.AddMarkupContent(55, "<span class=\"fas fa-sign-out-alt btn-icon\"></span>Abmelden\r\n            ")));
            builder.CloseComponent();
            builder.AddMarkupContent(56, "\r\n            ");

            // The API token button is only rendered for users in the Admin role.
            builder.OpenComponent<AuthorizeView>(57);
            builder.AddComponentParameter(58, "Roles", "Admin");
            builder.AddAttribute(59, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<DxButton>(60);
                content.AddComponentParameter(61, "Text", "Api-Tokens");
                content.AddComponentParameter(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/Tokens")));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n\r\n        ");

            // Passes UserService down to the dialog as a cascading value, together with the user's
            // Id and RequireOldPassword set to true.
            builder.OpenComponent<CascadingValue<UserService>>(64);
            builder.AddComponentParameter(65, "Value", Service);
            builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<UserChangePasswordDialog>(67);
                content.AddComponentParameter(68, "RequireOldPassword", true);
                // The null-forgiving operator holds because this fragment is built only inside the
                // _user is not null branch and _user is assigned only in OnInitializedAsync.
                content.AddComponentParameter(69, "UserId", _user!.Id);
                content.AddComponentReferenceCapture(70, value => _dialog = (UserChangePasswordDialog) value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            // Closes the card; the early return keeps the alert and spinner out of this branch.
            builder.CloseElement();
            return;
        }

        // Loaded with no user found: shows the error alert instead of the profile.
        if (_loaded)
        {
            builder.OpenComponent<Alert>(71);
            builder.AddComponentParameter(72, "Level", Alert.AlertLevel.Danger);
            builder.AddAttribute(73, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(74, "\r\n        Unbekanntes Benutzerprofil!\r\n    ")));
            builder.CloseComponent();
            return;
        }

        // Reached only before loading completes.
        builder.OpenComponent<Spinner>(75);
        builder.CloseComponent();
    }
}
