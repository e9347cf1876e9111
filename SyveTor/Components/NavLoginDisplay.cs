/*
 * Shows a profile dropdown and an info link in the navigation bar, but only for an authorized
 * user, by wrapping hand-built markup in an AuthorizeView. AuthorizeView passes the authentication
 * state into the Authorized fragment, which puts the user's name in the toggle's tooltip and
 * renders links to the profile and logout pages. Separately, OnInitialized asks the injected
 * HttpContextService for the current user's id and stores it in Id. The rendered markup does not
 * read that id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Services;

namespace SyveTor.Components;

public class NavLoginDisplay : ComponentBase
{
    /// <summary>
    /// Supplied by dependency injection before OnInitialized runs, so GetUserId can use it.
    /// </summary>
    [Inject]
    private HttpContextService ContextService { get; set; }

    /// <summary>
    /// Set once at initialization from the current HTTP context.
    /// </summary>
    private string Id { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Only the Authorized fragment is given, so an unauthorized visitor gets nothing from this
        // component.
        __builder.OpenComponent<AuthorizeView>(0);
        // The sequence numbers are fixed literals that rise through the method; Blazor's diffing
        // matches frames by them, so new elements need new unique numbers, not renumbered ones.
        __builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => builder =>
        {
            builder.OpenElement(2, "li");
            builder.AddAttribute(3, "class", "nav-item dropdown list-unstyled dropstart");
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "class", "nav-link dropdown-toggle");
            builder.AddAttribute(6, "href", "#");
            // The menu's aria-labelledby below refers to this id, so the two values must stay in
            // step.
            builder.AddAttribute(7, "id", "profileDropdown");
            builder.AddAttribute(8, "role", "button");
            // Bootstrap's dropdown script opens the menu on this attribute; no C# handler is
            // involved.
            builder.AddAttribute(9, "data-bs-toggle", "dropdown");
            builder.AddAttribute(10, "aria-haspopup", "true");
            builder.AddAttribute(11, "aria-expanded", "false");
            // The null-conditional keeps a user without an identity from throwing; the title then
            // gets a null value.
            builder.AddAttribute(12, "title", context.User.Identity?.Name);
            builder.AddMarkupContent(13, "<span class=\"fas fa-user-circle\"></span>");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n            ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dropdown-menu shadow-sm dropdown-menu-right");
            builder.AddAttribute(17, "aria-labelledby", "profileDropdown");
            builder.OpenElement(18, "a");
            builder.AddAttribute(19, "href", "/Account/Profile");
            builder.AddAttribute(20, "class", "dropdown-item");
            builder.AddMarkupContent(21, "<span class=\"fas fa-user\"></span>&ensp;Profil");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                <div class=\"dropdown-divider\"></div>\r\n                ");
            builder.OpenElement(23, "a");
            builder.AddAttribute(24, "href", "/Account/Logout");
            builder.AddAttribute(25, "class", "dropdown-item");
            builder.AddMarkupContent(26, "<span class=\"fas fa-sign-out-alt\"></span>&ensp;Abmelden");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The info link is a separate list item after the closed dropdown item, not part of
            // the menu.
            builder.AddMarkupContent(27, "\r\n\r\n        ");
            builder.AddMarkupContent(28, "<li class=\"nav-item\"><a href=\"about\" class=\"text-light nav-link\" title=\"Info\"><span class=\"fas fa-info-circle\"></span></a></li>");
        }));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        GetUserId();
        base.OnInitialized();
    }

    private void GetUserId()
    {
        Id = ContextService.GetCurrentUserId();
    }
}
