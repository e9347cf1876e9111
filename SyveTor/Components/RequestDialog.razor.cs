/*
 * Wraps a DevExpress popup as a confirmation dialog, with OK and Cancel buttons in the footer and
 * the caller's content in the body. A parent opens it by calling Show, which sets ShowModal and
 * requests a render. OK disables both buttons, awaits OnClose(true), hides the popup and enables
 * the buttons again. Cancel uses the popup's own close callback, and the Closing handler reports
 * OnClose(false) to the parent.
 */
using System.Threading.Tasks;

using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components;

public class RequestDialog : ComponentBase
{
    /// <summary>
    /// Bound to the popup's Visible parameter and updated back through VisibleChanged when the
    /// popup hides itself.
    /// </summary>
    private bool ShowModal { get; set; }
    private bool _buttonsEnabled = true;

    [Parameter]
    public SizeMode SizeMode { get; set; } = SizeMode.Medium;

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string OkButtonText { get; set; } = "Ok";

    [Parameter]
    public string CssClass { get; set; }

    [Parameter]
    public string CancelButtonText { get; set; } = "Abbruch";

    [Parameter]
    public bool ButtonsEnabled
    {
        get => _buttonsEnabled;
        set
        {
            _buttonsEnabled = value;
            // Setting the value requests a render through InvokeAsync, so the footer buttons
            // reflect it even when it is set outside the render cycle.
            InvokeAsync(StateHasChanged);
        }
    }

    private async Task ModalCancel()
    {
        await OnClose.InvokeAsync(false);
        ShowModal = false;
    }

    private async Task ModalOk()
    {
        // The buttons are disabled and rendered before the parent's handler is awaited, so neither
        // button can be clicked again while OnClose(true) is still running.
        ButtonsEnabled = false;
        await InvokeAsync(StateHasChanged);
        await OnClose.InvokeAsync(true);
        ShowModal = false;
        ButtonsEnabled = true;
    }

    public void Show()
    {
        ShowModal = true;
        // Show can be called from outside the render cycle, so the render is requested through
        // InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private async Task OnClosing(PopupClosingEventArgs obj)
    {
        await OnClose.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "SizeMode", SizeMode);
        builder.AddComponentParameter(2, "ShowFooter", true);
        builder.AddComponentParameter(3, "HeaderText", Title);
        builder.AddComponentParameter(4, "CssClass", CssClass);
        builder.AddComponentParameter(5, "Closing",
            EventCallback.Factory.Create<PopupClosingEventArgs>(this, OnClosing));
        builder.AddComponentParameter(6, "Visible", ShowModal);
        builder.AddComponentParameter(7, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { ShowModal = value; }));
        builder.AddAttribute(8, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(_ => body =>
            body.AddContent(0, ChildContent)));
        builder.AddAttribute(9, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(footerContext => footer =>
            BuildFooter(footer, footerContext)));
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder, IPopupElementInfo footerContext)
    {
        builder.OpenComponent<DxButton>(0);
        builder.AddComponentParameter(1, "CssClass", "me-1");
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ModalOk));
        builder.AddComponentParameter(3, "Text", OkButtonText);
        builder.AddComponentParameter(4, "Enabled", ButtonsEnabled);
        builder.AddComponentParameter(5, "RenderStyle", ButtonRenderStyle.Primary);
        builder.AddComponentParameter(6, "SizeMode", SizeMode);
        builder.CloseComponent();

        builder.OpenComponent<DxButton>(7);
        // Cancel hands closing to the popup itself; OnClosing then reports OnClose(false) when the
        // popup closes.
        builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, footerContext.CloseCallback));
        builder.AddComponentParameter(9, "Text", CancelButtonText);
        builder.AddComponentParameter(10, "Enabled", ButtonsEnabled);
        builder.AddComponentParameter(11, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(12, "SizeMode", SizeMode);
        builder.CloseComponent();
    }
}
