/*
 * Wraps a DevExpress popup as a confirm dialog with OK and cancel buttons. It is opened by calling
 * Show, and it reports the outcome through OnClose: true for OK, false for any other close. OK
 * runs ModalOk, which disables both buttons while the parent's handler runs and then hides the
 * popup. Cancel uses the popup's own close callback, which leads into OnClosing. The _closedByOk
 * flag links the two paths so that a close after OK is not reported again as a cancel.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components.Shared;

public class RequestDialog : ComponentBase
{
    private bool _buttonsEnabled = true;
    private bool _closedByOk;
    private bool ShowModal { get; set; }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public SizeMode SizeMode { get; set; } = SizeMode.Medium;

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string OkButtonText { get; set; } = "Ok";

    [Parameter]
    public string CancelButtonText { get; set; } = "Abbruch";

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// The setter schedules a re-render through InvokeAsync, so a parent can toggle the buttons
    /// from any thread and the footer updates.
    /// </summary>
    [Parameter]
    public bool ButtonsEnabled
    {
        get => _buttonsEnabled;
        set
        {
            _buttonsEnabled = value;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    private async Task ModalCancel()
    {
        await OnClose.InvokeAsync(false);
        ShowModal = false;
    }

    /// <summary>
    /// Disabling the buttons and re-rendering before awaiting OnClose stops the user from pressing
    /// OK or cancel again while a slow handler runs; the buttons are re-enabled at the end for the
    /// next time the dialog opens.
    /// </summary>
    private async Task ModalOk()
    {
        ButtonsEnabled = false;
        await InvokeAsync(StateHasChanged);
        await OnClose.InvokeAsync(true);
        _closedByOk = true;
        ShowModal = false;
        ButtonsEnabled = true;
    }

    public void Show()
    {
        ShowModal = true;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The flag set by ModalOk is used once and then reset, so later closes of the same instance
    /// again report false.
    /// </summary>
    private async Task OnClosing(PopupClosingEventArgs obj)
    {
        if (_closedByOk) { _closedByOk = false; return; }
        await OnClose.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "SizeMode", (SizeMode?)SizeMode);
        builder.AddComponentParameter(2, "ShowFooter", true);
        builder.AddComponentParameter(3, "HeaderText", Title);
        builder.AddComponentParameter(4, "CssClass", CssClass);
        builder.AddComponentParameter(5, "Closing", EventCallback.Factory.Create<PopupClosingEventArgs>(this, OnClosing));
        builder.AddComponentParameter(6, "Visible", ShowModal);
        // Keeps ShowModal in step when the popup changes its own visibility, so the next render
        // does not reopen it.
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => ShowModal = value));
        builder.AddAttribute(8, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
        {
            body.AddContent(9, ChildContent);
        }));
        builder.AddAttribute(10, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(footerContext => footer =>
        {
            footer.OpenComponent<DxButton>(11);
            footer.AddComponentParameter(12, "CssClass", "me-1");
            footer.AddComponentParameter(13, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ModalOk));
            footer.AddComponentParameter(14, "Text", OkButtonText);
            footer.AddComponentParameter(15, "Enabled", ButtonsEnabled);
            footer.AddComponentParameter(16, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(17, "SizeMode", (SizeMode?)SizeMode);
            footer.CloseComponent();
            footer.AddMarkupContent(18, "\r\n\r\n        ");
            footer.OpenComponent<DxButton>(19);
            footer.AddComponentParameter(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, footerContext.CloseCallback));
            footer.AddComponentParameter(21, "Text", CancelButtonText);
            footer.AddComponentParameter(22, "Enabled", ButtonsEnabled);
            footer.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(24, "SizeMode", (SizeMode?)SizeMode);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
