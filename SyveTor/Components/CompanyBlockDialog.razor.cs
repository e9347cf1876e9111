/*
 * Shows a popup asking for a reason before a company is blocked or unblocked. Each time parameters
 * arrive it asks BlockService whether company Id is blocked, loads the matching comment and reads
 * the current user's name. The header, prompt text and button labels all follow that blocked flag.
 * Confirming sends the typed comment to BlockService with the opposite flag, so the dialog always
 * toggles the current state. Either way the parent is told through OnClose, and the popup has no
 * visibility state of its own.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Components
{
    public class CompanyBlockDialog : ComponentBase
    {
        [Parameter] public bool Enabled { get; set; } = true;

        [Inject] private BlockService Service { get; set; } = null!;
        [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthState { get; set; } = null!;
        [Inject] private ToastService Toaster { get; set; } = null!;

        [Parameter] public int Id { get; set; }
        [Parameter] public EventCallback<bool> OnClose { get; set; }

        private ActivityEntry Entry { get; set; } = null!;
        private string Comment { get; set; } = string.Empty;
        private string _headerText = string.Empty;
        private bool _isBlocked = false;
        private string? _userName;
        /// <summary>
        /// Label and icon follow the block state: a blocked company gets the unlock pair, any other
        /// the lock pair.
        /// </summary>
        private string BtnText => _isBlocked ? "Entsperren" : "Sperren";
        private string BtnIcon => _isBlocked ? "fas fa-unlock btn-icon" : "fas fa-lock btn-icon";

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter change, not only once, so a new Id reloads the state,
            // comment and header text.
            _isBlocked = await Service.IsCompanyBlockedAsync(Id);
            // The current state is passed along, so the comment loaded depends on whether the
            // company is blocked now.
            Comment = await Service.GetCompanyBlockCommentAsync(Id, _isBlocked);
            var authState = await AuthState.GetAuthenticationStateAsync();
            _userName = authState.User.Identity?.Name;
            _headerText = (_isBlocked ? "Entsperrgrund" : "Sperrgrund") + " angeben";
            await base.OnInitializedAsync();
        }

        private async Task Submit(bool submit)
        {
            if(submit)
            {
                try
                {
                    // Passes the negated state as the target: a blocked company (_isBlocked true)
                    // is sent with false, an unblocked one with true.
                    await Service.BlockCompanyAsync(Id, Comment, _userName, !_isBlocked);
                }
                catch (Exception e)
                {
                    // Failures are only shown as a toast; the close callback below still runs with
                    // the original submit value.
                    Toaster.ShowError(e.Message);
                }
            }
            // Also reached on cancel, where submit is false and no service call is made.
            await OnClose.InvokeAsync(submit);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            // Visible is fixed to true, so the popup shows whenever this component is rendered.
            builder.AddComponentParameter(1, "Visible", true);
            builder.AddComponentParameter(2, "ShowFooter", true);
            builder.AddComponentParameter(3, "HeaderText", _headerText);
            builder.AddAttribute(4, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(5, "small");
                content.AddContent(6, "Geben Sie bitte hier den Grund der ");
                content.AddContent(7, _isBlocked ? "Entsperrung" : "Sperrung");
                content.AddContent(8, " an.");
                content.CloseElement();
                content.OpenElement(10, "textarea");
                content.AddAttribute(11, "class", "form-control");
                content.AddAttribute(12, "rows", "3");
                content.AddAttribute(13, "value", BindConverter.FormatValue(Comment));
                // The binder writes Comment on each keystroke, and the re-render that follows
                // updates the Ok button's Enabled state.
                content.AddAttribute(14, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => Comment = value, Comment));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
            }));
            builder.AddAttribute(15, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
            {
                footer.OpenComponent<DxButton>(16);
                footer.AddComponentParameter(17, "RenderStyle", ButtonRenderStyle.Primary);
                footer.AddComponentParameter(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Submit(true)));
                footer.AddComponentParameter(19, "Text", "Ok");
                // Ok stays disabled while the comment is empty or only whitespace, so a reason is
                // required.
                footer.AddComponentParameter(20, "Enabled", !string.IsNullOrWhiteSpace(Comment));
                footer.CloseComponent();
                footer.OpenComponent<DxButton>(22);
                footer.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Secondary);
                footer.AddComponentParameter(24, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Submit(false)));
                footer.AddComponentParameter(25, "Text", "Abbrechen");
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
