/*
 * Shows a DevExpress popup for creating or editing a user, building its render tree by hand. A
 * parent calls Show, which opens the popup, clears earlier errors and loads either the user with
 * the given Id through the scoped UserService or an empty DTO. Save creates or updates depending
 * on the DTO's id, and any failure stays visible as alerts in the popup body. OnClose reports true
 * after a successful save and false on cancel.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Services.Authorization;
using SyveTor.Shared.TransferObjects;
using System.Security.Claims;

namespace SyveTor.Components
{
    /// <summary>
    /// OwningComponentBase gives the component its own DI scope, so Service is a UserService
    /// resolved from that scope and disposed with the component.
    /// </summary>
    public class UserEditDialog : OwningComponentBase<UserService>
    {
        #region parameters
        /// <summary>
        /// Der Benutzer Id
        /// </summary>
        [Parameter]
        public int Id { get; set; }

        /// <summary>
        /// Der Close Event
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnClose { get; set; }
        #endregion

        #region injections
        /// <summary>
        /// Lizenzprüfung
        /// </summary>
        [Inject]
        private LicenseService LicenseService { get; set; }

        /// <summary>
        /// Der Authentication Provider
        /// </summary>
        [Inject]
        private AuthenticationStateProvider AuthState { get; set; }
        #endregion

        #region privates
        /// <summary>
        /// Die Sichtbarkeit des Popups
        /// </summary>
        private bool Visible { get; set; }

        /// <summary>
        /// Der Header
        /// </summary>
        private string _headerText = string.Empty;

        /// <summary>
        /// Der Benutzer
        /// </summary>
        private EditUserDto _user;

        /// <summary>
        /// Der aktuelle Benutzer
        /// </summary>
        private ClaimsPrincipal _currentUser;

        #endregion

        #region lifecycle
        protected override async Task OnInitializedAsync()
        {
            // The principal is read once at initialization and later passed to UpdateUserAsync.
            _currentUser = (await AuthState.GetAuthenticationStateAsync()).User;
        }
        #endregion

        #region methods
        /// <summary>
        /// Das Popup anzeigen
        /// </summary>
        /// <param name="newUser">In true wird ein neuer Benutzer angelegt</param>
        public Task Show(bool newUser = false)
        {
            Visible = true;
            // Clears the errors of an earlier attempt, so a reopened popup starts without alerts.
            Result = IdentityResult.Success;
            return LoadData(newUser);
        }

        /// <summary>
        /// Daten laden
        /// </summary>
        private async Task LoadData(bool newUser)
        {
            if (!newUser)
            {
                // Edit mode loads by the Id parameter, so Id must be set before Show(false) is
                // called.
                _user = await Service.GetEditAsync(Id);
                _headerText = "Benutzer editieren";
            }
            else
            {
                _user = new();
                _headerText = "Benutzer anlegen";
            }
            // InvokeAsync moves the re-render onto the renderer's context, because Show can be
            // awaited from a parent's code rather than from this component's own event.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Das Ergebnis
        /// </summary>
        private IdentityResult Result { get; set; }

        /// <summary>
        /// Die Speichern
        /// </summary>
        private async Task Save()
        {
            //Validierung einzeln behandeln
            try
            {
                // An id below 1 selects creation, for example 0 on the DTO made by new() in
                // LoadData. An id of 1 or more selects an update.
                Result = _user.Id < 1 ? await Service.CreateUserAsync(_user) : await Service.UpdateUserAsync(_user, _currentUser);
            }
            catch (FluentValidation.ValidationException ex)
            {
                // A validation message becomes a single IdentityError with Code "Validation", so
                // it is rendered like the identity errors. Other exceptions are not caught here.
                var error = new IdentityError { Code = "Validation", Description = ex.Message };
                Result = IdentityResult.Failed(new[] { error });
            }

            // On failure the popup stays open, and the next render lists Result.Errors.
            if (Result.Succeeded)
            {
                Visible = false;
                await OnClose.InvokeAsync(true);
            }
        }

        /// <summary>
        /// Abbrechen
        /// </summary>
        private async Task Cancel()
        {
            Visible = false;
            await OnClose.InvokeAsync(false);
        }
        #endregion

        #region rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "ShowFooter", true);
            builder.AddComponentParameter(2, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(3, "HeaderText", _headerText);
            builder.AddComponentParameter(4, "Visible", Visible);
            // Two-way binding writes a close triggered by the popup itself back into Visible. That
            // path does not invoke OnClose.
            builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
            // Both templates ignore the context and return the builder methods. The body uses
            // sequence numbers 7–17, so the footer starts at 18 and every number stays unique in
            // this component.
            builder.AddAttribute(6, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => BuildBody));
            builder.AddAttribute(18, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => BuildFooter));
            builder.CloseComponent();
        }

        /// <summary>
        /// Der Inhalt des Popups
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            // _user is null on a first edit until GetEditAsync completes, so a loading indicator
            // is shown meanwhile.
            if (_user != null)
            {
                builder.OpenComponent<UserForm>(7);
                builder.AddComponentParameter(8, "User", _user);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Loading>(9);
                builder.CloseComponent();
            }

            // Each error in a failed Result gets its own danger alert inside one wrapping div.
            if (!Result.Succeeded)
            {
                builder.OpenElement(10, "div");
                foreach (var error in Result.Errors)
                {
                    builder.OpenComponent<Alert>(11);
                    builder.AddComponentParameter(12, "Level", Alert.AlertLevel.Danger);
                    // foreach declares a fresh error variable per iteration, so each lambda shows
                    // its own error.
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(14, "b");
                        content.AddContent(15, error.Code);
                        content.CloseElement();
                        // A non-breaking space separates the bold code from the description, for
                        // example "Validation" followed by the validator's message.
                        content.AddContent(16, "\u00A0");
                        content.AddContent(17, error.Description);
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Die Schaltflächen des Popups
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxButton>(19);
            builder.AddComponentParameter(20, "RenderStyle", ButtonRenderStyle.Primary);
            builder.AddComponentParameter(21, "IconCssClass", "fas fa-save btn-icon");
            builder.AddComponentParameter(22, "Text", "Speichern");
            // The callback has this as its receiver, so the component re-renders after Save
            // finishes and any new errors appear.
            builder.AddComponentParameter(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\r\n        ");
            builder.OpenComponent<DxButton>(25);
            builder.AddComponentParameter(26, "RenderStyle", ButtonRenderStyle.Secondary);
            builder.AddComponentParameter(27, "Text", "Schließen");
            builder.AddComponentParameter(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseComponent();
        }
        #endregion
    }
}
