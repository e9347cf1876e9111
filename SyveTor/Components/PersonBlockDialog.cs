/*
 * Shows a popup that asks for a reason before blocking or unblocking the person given by Id, then
 * flips that person's block state through BlockService. Each time parameters are set it loads four
 * things: whether the person is blocked, the stored comment for that state, the signed-in user
 * name and whether the person is present. Those fields drive the header, the wording, the button
 * and a warning alert. Ok sends the inverted block state with the comment and user name, and a
 * failure becomes an error toast. Ok and Cancel both raise OnClose with true.
 */
using System;
using System.Text.Encodings.Web;
using System.Threading.Channels;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Services;

namespace SyveTor.Components;

public class PersonBlockDialog : ComponentBase
{
    [Parameter]
    public int Id { get; set; }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }
    [Inject]
    BlockService Service {get;set;} = default!;
    [Inject]
    private PresenceService PresenceService { get; set; } = default!;

    [Inject]
    AuthenticationStateProvider AuthState {get;set;} = default!;
    [Inject]
    private SyveTor.Services.ToastService Toaster { get; set; }

    /// <summary>
    /// Set from PresenceService when parameters are set; when true, the body renders a warning
    /// alert above the text area.
    /// </summary>
    private bool _isPresent;
    private string? _userName;
    private string Comment {get;set;} = string.Empty;
    [Parameter]
    public bool Enabled {get;set;} = true;

    
    /// <summary>
    /// Derived from IsBlocked; for example, a blocked person gives the header "Entsperrgrund
    /// angeben", an unblocked one "Sperrgrund angeben".
    /// </summary>
    private string HeaderText => $"{(IsBlocked ? "Entsperrgrund" : "Sperrgrund")} angeben";
    private string BtnText => IsBlocked ? "Entsperren" : "Sperren";
    private string BtnIcon => IsBlocked ? "fas fa-unlock btn-icon" : "fas fa-lock btn-icon";

    private bool IsBlocked {get;set;}
    /// <summary>
    /// Runs on every parameter set, so a new Id reloads all state. The comment lookup takes
    /// IsBlocked, so it must run after the blocked check.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        IsBlocked = await Service.IsPersonBlockedAsync(Id);
        Comment = await Service.GetPersonBlockCommentAsync(Id, IsBlocked);

        var authState = await AuthState.GetAuthenticationStateAsync();
        _userName = authState.User.Identity?.Name;
        _isPresent = PresenceService.State.AnyPerson(Id);
        
        await base.OnInitializedAsync();
    }
    /// <summary>
    /// With submit false the service call is skipped and only the close callback runs.
    /// </summary>
    private async Task Submit(bool submit)
    {
        if (submit) {
            try {
                // Passes the inverse of the current state, so a blocked person is unblocked and
                // vice versa; _userName is null when the identity has no name.
                await Service.BlockPersonAsync(Id, Comment, _userName, !IsBlocked);
            } catch(Exception e) {
                Toaster.ShowError(e.Message);            
            }
        }
        // Raised after a successful call, after a failed call that showed a toast, and after a
        // cancel alike.
        await OnClose.InvokeAsync(true);
        await InvokeAsync(() => StateHasChanged());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        // Visible is fixed to true, so the popup is shown whenever this component is rendered.
        builder.AddComponentParameter(1, "Visible", true);
        builder.AddComponentParameter(2, "HeaderText", HeaderText);
        builder.AddComponentParameter(3, "ShowFooter", true);
        builder.AddAttribute(4, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body => {
            if (_isPresent) {
                body.OpenComponent<Alert>(5);
                body.AddComponentParameter(6, "Level", Alert.AlertLevel.Warning);
                body.AddAttribute(7, "ChildContent", (RenderFragment)(content => {
                    content.AddContent(8, "Die Person ist anwesend!");
                }));
                body.CloseComponent();
            }
            body.OpenElement(9, "small");
            body.AddContent(10, "Geben Sie bitte hier den Grund der ");
            body.AddContent(11, IsBlocked ? "Entsperrung" : "Sperrung");
            body.AddContent(12, " an.");
            body.CloseElement();
            body.AddMarkupContent(13, "\r\n        ");
            body.OpenElement(14, "textarea");
            body.AddAttribute(15, "class", "form-control");
            body.AddAttribute(16, "rows", "3");
            body.AddAttribute(17, "value", BindConverter.FormatValue(Comment));
            // The binder writes each keystroke into Comment; the re-render that follows updates
            // the Ok button's Enabled state.
            body.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, value => { Comment = value; }, Comment));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();
        }));
        builder.AddAttribute(19, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer => {
            footer.OpenComponent<DxButton>(20);
            footer.AddComponentParameter(21, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Submit(true)));
            footer.AddComponentParameter(23, "Text", "Ok");
            // Ok stays disabled while the comment is empty or only whitespace; for example, "   "
            // keeps it disabled.
            footer.AddComponentParameter(24, "Enabled", !string.IsNullOrWhiteSpace(Comment));
            footer.CloseComponent();
            footer.AddMarkupContent(25, "\r\n        ");
            footer.OpenComponent<DxButton>(26);
            footer.AddComponentParameter(27, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Submit(false)));
            footer.AddComponentParameter(29, "Text", "Abbrechen");
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
