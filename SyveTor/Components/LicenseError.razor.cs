/*
 * Shows the page for an invalid license. It renders a heading, a card with the device id in a
 * copyable input, and a card whose content depends on the signed-in user: the license upload for
 * admins, a permission message for other signed-in users, and a login form for anonymous visitors.
 * Below these come danger alerts picked from the license state. The authentication state is
 * fetched once in OnInitializedAsync and read during rendering. A successful login leaves the page
 * through a full navigation, and a failed one only re-renders.
 */
using SyveTor.Components.Shared;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SyveTor.License;
using SyveTor.Localization;
using SyveTor.Models;
using SyveTor.Services;
using SyveTor.Shared.States;

namespace SyveTor.Components
{
    public class _LicenseError : ComponentBase
    {
        /// <summary>
        /// Set by OnInitializedAsync and read by BuildRenderTree to choose the upload, permission
        /// or login branch. It is not fetched again after a login attempt, so a failed login
        /// re-renders the same branch.
        /// </summary>
        private AuthenticationState? _isAuthed;

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private LoginService      LoginService      { get; set; }

        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }
        [Inject] private LicenseStateProvider        LicenseStateProvider { get; set; }
        [Inject] private IStringLocalizer<App>       Locale               { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "text-center");
            builder.AddContent(4, Locale["error_license_invalid"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card");
            builder.AddAttribute(8, "style", "margin-bottom: 7px");
            builder.OpenElement(9, "h4");
            builder.AddAttribute(10, "class", "card-header");
            builder.AddContent(11, Locale["hardware_no"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n        ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-body");
            builder.OpenComponent<TextInputCopy>(15);
            // The device id is passed as the copy input's Value, so it can be copied for the
            // license request.
            builder.AddComponentParameter(16, "Value", LicenseStateProvider.DeviceId);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n\r\n    ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "card");
            builder.AddAttribute(20, "style", "margin-bottom: 7px");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card-body");
            // A missing Identity counts as not authenticated through the null-conditional and the
            // false fallback. Only an authenticated user reaches the role check.
            if (_isAuthed.User.Identity?.IsAuthenticated ?? false)
            {
                if (_isAuthed.User.IsInRole("Admin"))
                {
                    builder.OpenComponent<LicenseUpload>(23);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(24, "p");
                    builder.AddContent(25, Locale["error_license_upload_permission"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<LoginForm>(26);
                // The login form's submit goes to LogInAsync, which receives the entered
                // LoginModel.
                builder.AddComponentParameter(27, "OnSubmit", EventCallback.Factory.Create<LoginModel>(this, LogInAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The state is read once per render. SubscriptionExpired and ValidityExpired each
            // produce exactly one alert. Every other state, a valid one included, falls through to
            // the validation failures.
            LicenseState state = LicenseStateProvider.State;
            if (state == LicenseState.SubscriptionExpired)
            {
                builder.OpenComponent<Alert>(28);
                builder.AddComponentParameter(29, "Level", Alert.AlertLevel.Danger);
                builder.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(31, "strong");
                    content.AddContent(32, Locale["error_license_invalid_update"].Value);
                    content.CloseElement();
                    content.AddMarkupContent(33, "<br>\r\n                ");
                    content.OpenElement(34, "small");
                    // Only month and year of the subscription date go into the localized message,
                    // as "MM.yyyy". The expiry alert below uses the full "dd.MM.yyyy".
                    content.AddContent(35, Locale["error_license_invalid_update_message", LicenseStateProvider.License.SubscriptionDate.ToString("MM.yyyy")].Value);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }
            else if (state == LicenseState.ValidityExpired)
            {
                builder.OpenComponent<Alert>(36);
                builder.AddComponentParameter(37, "Level", Alert.AlertLevel.Danger);
                builder.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(39, "strong");
                    content.AddContent(40, Locale["error_license_expired"].Value);
                    content.CloseElement();
                    content.AddMarkupContent(41, "<br>\r\n                ");
                    content.OpenElement(42, "small");
                    content.AddContent(43, Locale["error_license_expired_message", LicenseStateProvider.License.ExpirationDate.ToString("dd.MM.yyyy")].Value);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                // One alert is rendered per failure, and an empty list renders none. Each lambda
                // captures its own foreach variable, so every alert shows its own ErrorMessage.
                foreach (ValidationFailure failure in LicenseStateProvider.ValidationFailures)
                {
                    builder.OpenComponent<Alert>(44);
                    builder.AddComponentParameter(45, "Level", Alert.AlertLevel.Danger);
                    builder.AddAttribute(46, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(47, "strong");
                        content.AddContent(48, failure.ErrorMessage);
                        content.CloseElement();
                        content.AddMarkupContent(49, "<br>\r\n                    ");
                        content.OpenElement(50, "small");
                        content.AddContent(51, Locale["error_license_contact_dealer"].Value);
                        content.CloseElement();
                    }));
                    builder.CloseComponent();
                }
            }

            // Closes the container div opened first, so the alerts sit inside the container after
            // the cards.
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // The awaited state is stored for rendering. The component re-renders when this task
            // completes.
            _isAuthed = await AuthStateProvider.GetAuthenticationStateAsync();
        }

        private async Task LogInAsync(LoginModel model)
        {
            LoginService.LoginResult result = await LoginService.LogInAsync(model);

            if (result.Succeeded)
            {
                // forceLoad is true, so the browser makes a full request to /login with the
                // returned key instead of routing on the client. The return skips the re-render
                // because the page is being left.
                NavigationManager.NavigateTo($"/login?key={result.LoginKey}", true);
                return;
            }

            // On failure the component only re-renders. InvokeAsync runs StateHasChanged on the
            // renderer's dispatcher after the awaited login call.
            await InvokeAsync(StateHasChanged);
        }
    }
}
