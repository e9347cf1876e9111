/*
 * Shows a user's profile, selected by the integer id in the route, to signed-in users. On
 * initialization it loads the user through UserService and builds an activity-log filter from the
 * user name. When a user is found, it renders read-only login, role and name fields, a theme
 * selector, buttons to change the password, log out and (for admins) manage API tokens, and the
 * filtered activity log; otherwise it shows a danger alert. The change-password dialog gets the
 * service as a cascading value and is captured into a field so the button handler can open it.
 */
using SyveTor.Components.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using SyveTor.Services;
using SyveTor.Services.Authorization;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.Threading;

namespace SyveTor.Components.Pages;

/// <summary>
/// Only authenticated users reach the page, and the int route constraint means a non-numeric
/// segment does not match this route at all.
/// </summary>
[Authorize]
[Route("/userprofile/{Id:int}")]
public class UserProfilePage : ComponentBase
{
    [Parameter]
    public int Id { get; set; }

    [Inject]
    protected UserService Service { get; set; } = default!;

    [Inject]
    private ToastService Toast { get; set; } = default!;

    [Inject]
    private ActivityLogService ActivityLogService { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Stays null when no user exists for Id; the render tree and ShowChangePassword both check for
    /// that.
    /// </summary>
    private UserDto User { get; set; } = default!;
    /// <summary>
    /// Limits the activity log to user-type objects whose text matches this user's login name.
    /// </summary>
    private ActivityLogFilter Filter { get; set; } = default!;

    /// <summary>
    /// Set only by the reference capture in the render tree, so it stays null until a render has
    /// happened with a non-null User.
    /// </summary>
    private UserChangePasswordDialog _dialog;

    /// <summary>
    /// While this await is pending the framework can render once with User still null, so the
    /// unknown-profile alert may show briefly before the second render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
        await base.OnInitializedAsync();
    }

    private async Task LoadData()
    {
        // CancellationToken.None means the lookup cannot be cancelled, even if the user leaves the
        // page.
        User = await Service.GetUserAsync(Id, CancellationToken.None);
        // User?.UserName keeps filter creation from throwing when no user was found; the filter
        // text is then null.
        Filter = new ActivityLogFilter
        {
            ObjectType = ObjectType.User,
            FilterText = User?.UserName
        };
    }

    /// <summary>
    /// Runs from the change-password button, which is rendered only when User is non-null, so by
    /// then _dialog has been captured.
    /// </summary>
    private void ShowChangePassword()
    {
        if (User == null)
        {
            return;
        }

        // The task from Show is not awaited, so this handler returns while the dialog is still
        // open.
        _dialog.Show().ConfigureAwait(false);
        // Schedules a re-render through the renderer's dispatcher so the page reflects the
        // dialog's state.
        InvokeAsync(StateHasChanged);
    }

    protected void OnChangePasswordClose(bool success)
    {
        if (success)
        {
            Toast.ShowSuccess("Das Passwort wurde geändert.");
        }
        else
        {
            Toast.ShowError("Das Passwort wurde nicht geändert.");
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals per source position, so the diff stays stable across
    /// renders; the User branch and the alert branch use separate ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddMarkupContent(2, "<h1>Profil</h1>");

        if (User != null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card shadow-sm");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-6");
            builder.AddMarkupContent(11, "<label for=\"UN\">Login</label>\r\n                        ");
            builder.OpenComponent<DxTextBox>(12);
            builder.AddComponentParameter(13, "Id", "UN");
            builder.AddComponentParameter(14, "Text", User.UserName);
            builder.AddComponentParameter(15, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n                    ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-6");
            builder.AddMarkupContent(19, "<label for=\"RN\">Rolle</label>\r\n                        ");
            builder.OpenComponent<DxTextBox>(20);
            builder.AddComponentParameter(21, "Id", "RN");
            builder.AddComponentParameter(22, "Text", User.RoleName);
            builder.AddComponentParameter(23, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n\r\n                    ");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-6");
            builder.AddMarkupContent(27, "<label for=\"NA\">Name</label>\r\n                        ");
            builder.OpenComponent<DxTextBox>(28);
            builder.AddComponentParameter(29, "Id", "NA");
            builder.AddComponentParameter(30, "Text", User.Name);
            builder.AddComponentParameter(31, "ReadOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n\r\n                    ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "col-6");
            builder.AddMarkupContent(35, "<label>Theme</label>\r\n                        ");
            builder.OpenComponent<ThemeSelector>(36);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n            ");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "card-footer");

            builder.OpenComponent<DxButton>(40);
            builder.AddComponentParameter(41, "RenderStyle", ButtonRenderStyle.Secondary);
            // Created with this as receiver, so the page re-renders after ShowChangePassword
            // returns.
            builder.AddComponentParameter(42, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowChangePassword));
            builder.AddAttribute(43, "ChildContent", (RenderFragment<RenderFragment>)(context => content =>
            {
                content.AddMarkupContent(44, "<span class=\"fas fa-key btn-icon\"></span>Passwort ändern\r\n                ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(45, "\r\n                ");

            builder.OpenComponent<DxButton>(46);
            builder.AddComponentParameter(47, "RenderStyle", ButtonRenderStyle.Danger);
            // Logout goes through an inline script string that points the browser at /logout, not
            // through a Blazor callback.
            builder.AddComponentParameter(48, "onclick", "location.href='/logout'");
            builder.AddAttribute(49, "ChildContent", (RenderFragment<RenderFragment>)(context => content =>
            {
                content.AddMarkupContent(50, "<span class=\"fas fa-sign-out-alt btn-icon\"></span>Abmelden\r\n                ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(51, "\r\n                ");

            // The Api-Tokens button renders only for users in the Admin role; the NavigateTo call
            // neither forces a full page load nor replaces the history entry.
            builder.OpenComponent<AuthorizeView>(52);
            builder.AddComponentParameter(53, "Roles", "Admin");
            builder.AddAttribute(54, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<DxButton>(55);
                content.AddComponentParameter(56, "Text", "Api-Tokens");
                content.AddComponentParameter(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/Tokens", false, false)));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n\r\n            ");

            // The cascading value hands this page's UserService instance to the dialog and to
            // anything it renders.
            builder.OpenComponent<CascadingValue<UserService>>(59);
            builder.AddComponentParameter(60, "Value", Service);
            builder.AddComponentParameter(61, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<UserChangePasswordDialog>(62);
                content.AddComponentParameter(63, "RequireOldPassword", true);
                // The dialog is bound to the displayed user's id and asks for the old password
                // before changing it.
                content.AddComponentParameter(64, "UserId", User.Id);
                // Runs after the render is applied, replacing _dialog with the current dialog
                // instance.
                content.AddComponentReferenceCapture(65, value => _dialog = (UserChangePasswordDialog)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "mt-3");
            // Shows the log through Filter with the company, object, person and message columns
            // switched off.
            builder.OpenComponent<ActivityLogGrid>(68);
            builder.AddComponentParameter(69, "Filter", Filter);
            builder.AddComponentParameter(70, "CompanyColumnEnabled", false);
            builder.AddComponentParameter(71, "ObjectColumnEnabled", false);
            builder.AddComponentParameter(72, "PersonColumnEnabled", false);
            builder.AddComponentParameter(73, "MessageColumnEnabled", false);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Shown when GetUserAsync returned no user for Id, and also during the first render
            // before loading finishes.
            builder.OpenComponent<Alert>(74);
            builder.AddComponentParameter(75, "Level", Alert.AlertLevel.Danger);
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(77, "\r\n            Unbekanntes Benutzerprofil!\r\n        ");
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
