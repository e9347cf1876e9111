/*
 * Implements a DevExpress popup that assigns a scanned badge reference to one attendee. A parent
 * calls Show, which fetches BadgeService from the service provider on first use, clears the input
 * and error, opens the popup and asks a JavaScript function to focus the text box. Both a text
 * change and the Enter key lead to AssignBadge. AssignBadge reads the current user and asks
 * BadgeService to make the assignment. On success it reports true through OnClose and hides the
 * popup; on failure the popup stays open and the message appears in an alert.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Components;

public class AssignBadgeDialog : ComponentBase
{
    /// <summary>
    /// Set to true after a successful assignment and reset by Show; while it is true, neither text
    /// changes nor Enter start another assignment.
    /// </summary>
    private bool _assigned = false;
    private bool _busy = false;
    private string _errorMessage = "";
    private bool ShowModal { get; set; }
    private string ExternalBadgeRef { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private IServiceProvider ServiceProvider { get; set; }
    [Inject] private AuthenticationStateProvider AuthState { get; set; }
    private BadgeService BadgeService { get; set; }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }
    [Parameter]
    public Attendee Attendee { get; set; }
    [Parameter] 
    public string CssClass { get; set; }

    [Inject]
    public ToastService Toast { get; set; }

    /// <summary>
    /// Setting the value also queues a re-render through InvokeAsync.
    /// </summary>
    private bool Busy
    {
        get => _busy;
        set
        {
            _busy = value;
            InvokeAsync(StateHasChanged);
        }
    }     

    /// <summary>
    /// Reports false to the parent first, then hides the popup.
    /// </summary>
    private async Task ModalCancel()
    {
        await OnClose.InvokeAsync(false);
        ShowModal = false;
    }

    /// <summary>
    /// Only hides the popup; OnClose is not called, so the parent hears back only from Cancel or
    /// from a successful AssignBadge.
    /// </summary>
    private void ModalOk()
    {
        ShowModal = false;
    }

    public void Show()
    {
        // Fetched once on the first Show and kept afterwards; AssignBadge uses it, so Show must
        // have run before any assignment.
        if (BadgeService == null)
        {
            BadgeService = ServiceProvider.GetRequiredService<BadgeService>();
        }

        ExternalBadgeRef = "";
        _errorMessage = "";
        _assigned = false;
        ShowModal = true;
        // "focusinput" is the CSS class that RenderContent puts on the text box, and it is passed
        // to the JavaScript function focusEditor.
        InvokeAsync(() => Focus("focusinput"));                        
    }

    /// <summary>
    /// Clears the text and re-renders at once, so the box is empty before focus is requested again.
    /// </summary>
    private void ResetInput()
    {
        ExternalBadgeRef = "";
        StateHasChanged();
        InvokeAsync(() => Focus("focusinput"));
    }

    private async Task Focus(string cssClass)
    {
        await Js.InvokeAsync<string>("focusEditor", cssClass);
    }

    /// <summary>
    /// Empty values are ignored, so clearing the box never triggers an assignment; any other value
    /// is stored and, unless a badge was already assigned, sent straight on to AssignBadge.
    /// </summary>
    private async Task OnTextChanged(string newValue)
    {
        if (!string.IsNullOrEmpty(newValue))
        {
            ExternalBadgeRef = newValue;
            if (!_assigned)
            {
                await AssignBadge();
            }
        }   
    }

    /// <summary>
    /// Enter attempts an assignment and clears the input when it fails, so the next scan starts
    /// from an empty box; Escape only clears; all other keys are ignored.
    /// </summary>
    private async Task Check4Enter(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            if (_assigned)
            {
                return;
            }

            var result = await AssignBadge();

            if (!result)
            {
                ResetInput();
            }

        }
        else if (e.Key == "Escape")
        {
            ResetInput();
        }
    }

    /// <summary>
    /// Returns false without calling the service when the text is blank or whitespace (for example
    /// "  ") or when no Attendee is set. Busy stays true for the duration of the service call and
    /// is reset in finally, even after an exception. A failed result stores its message for the
    /// alert, while an exception also raises an error toast.
    /// </summary>
    private async Task<bool> AssignBadge()
    {
        if (string.IsNullOrWhiteSpace(ExternalBadgeRef))
        {
            return false;
        }

        if (Attendee == null)
        {
            return false;
        }

        Busy = true;

        try
        {
            var user = (await AuthState.GetAuthenticationStateAsync()).User;

            var result = await BadgeService.AssignBadgeAsync(Attendee.Id, ExternalBadgeRef, user);

            if (result.IsSuccess)
            {
                _assigned = true;
                // The parent is notified before the popup is hidden.
                await OnClose.InvokeAsync(true);
                ShowModal = false;

                return true;
            }
            else
            {
                _errorMessage = result.Message;
                _assigned = false;

                return false;
            }

        }
        catch (Exception e)
        {
            _errorMessage = e.Message;
            _assigned = false;
            Toast.ShowError(e.Message);

            return false;
        }
        finally
        {
            Busy = false;
        }

    }

    /// <summary>
    /// VisibleChanged writes back into ShowModal, so closing through the popup's own controls keeps
    /// the state in sync without calling OnClose. The footer fragment ignores its context and
    /// always renders the two buttons.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "ShowFooter", true);
        builder.AddComponentParameter(2, "CssClass", CssClass);
        builder.AddComponentParameter(3, "HeaderText", "Ausweis zuweisen");
        builder.AddComponentParameter(4, "Visible", ShowModal);
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { ShowModal = value; }));
        builder.AddComponentParameter(6, "Content", new RenderFragment(RenderContent));
        builder.AddComponentParameter(25, "FooterContentTemplate", new RenderFragment<IPopupElementInfo>(context => RenderFooter));
        builder.CloseComponent();
    }

    /// <summary>
    /// The attendee line appears only when an Attendee is set. The text box shows ExternalBadgeRef
    /// and feeds both handlers. The alert appears only while _errorMessage is non-empty, and Show
    /// clears that message.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (Attendee != null)
        {
            builder.OpenElement(7, "div");
            builder.AddContent(8, "Ausweis zu ");
            builder.AddContent(9, Attendee?.FirstName);
            builder.AddContent(10, " ");
            builder.AddContent(11, Attendee.LastName);
            builder.AddContent(12, " zuweisen");
            builder.CloseElement();
        }

        builder.OpenComponent<DxTextBox>(13);
        builder.AddComponentParameter(14, "Text", ExternalBadgeRef);
        builder.AddComponentParameter(15, "CssClass", "focusinput");
        builder.AddComponentParameter(16, "NullText", "Ausweis scannen...");
        builder.AddComponentParameter(17, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
        builder.AddComponentParameter(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Check4Enter));
        builder.CloseComponent();

        if (!string.IsNullOrEmpty(_errorMessage))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mt-2");
            builder.OpenComponent<Alert>(21);
            builder.AddComponentParameter(22, "Level", Alert.AlertLevel.Danger);
            builder.AddComponentParameter(23, "ChildContent", new RenderFragment(alertBuilder => alertBuilder.AddContent(24, _errorMessage)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// "Ok" only hides the popup, whereas "Abbruch" also reports false to the parent.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxButton>(26);
        builder.AddComponentParameter(27, "RenderStyle", ButtonRenderStyle.Primary);
        builder.AddComponentParameter(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalOk));
        builder.AddComponentParameter(29, "Text", "Ok");
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\r\n        ");
        builder.OpenComponent<DxButton>(31);
        builder.AddComponentParameter(32, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalCancel));
        builder.AddComponentParameter(34, "Text", "Abbruch");
        builder.CloseComponent();
    }

}
