/*
 * Renders the confirmation step of a device process: a heading, a bullet list chosen by target
 * action and attached documents, a signature canvas, an error alert and a footer with abort and
 * confirm buttons. Every text is localized with the process item's UiCulture. Abort raises
 * AbortRequested. Confirm either skips the signature or validates the canvas and raises
 * SignatureSet with its data. Failed validation leaves the component in place and only rerenders
 * it with an error message.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;
using System.Threading.Tasks;

namespace SyveTor.Components;

public class DeviceSignatureModule : ComponentBase
{
    [CascadingParameter]
    DeviceProcessItem ProcessItem { get; set; }

    [Parameter]
    public EventCallback AbortRequested { get; set; }

    [Parameter]
    public EventCallback<string> SignatureSet { get; set; }

    [Inject]
    private ICulturedStringLocalizer<App> Locale { get; set; }

    private SignatureCanvas _signatureCanvas;
    private string _errorMessage = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddComponentParameter(1, "BigLogo", false);
        builder.AddComponentParameter(2, "CenterContent", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "row w-100 justify-content-md-center");

            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "text-center mt-3 mb-5");
            content.OpenElement(8, "h1");
            content.AddContent(9, (string)Locale["signature", ProcessItem.UiCulture]);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(10, "\r\n        ");

            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "col-12 col-xl-10");
            content.AddMarkupContent(13, "<hr>\r\n            ");

            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "row mt-2 h5");
            content.OpenElement(16, "ul");
            // The conformity and data notes appear only for check-in and bracket the documents
            // note. For example, a check-in with two documents lists all three items, while any
            // other action without documents leaves the list empty.
            if (ProcessItem.TargetAction == DeviceTargetAction.CheckIn)
            {
                content.OpenElement(17, "li");
                content.AddContent(18, (string)Locale["device_signature_conformity_message", ProcessItem.UiCulture]);
                content.CloseElement();
            }
            if (ProcessItem.Documents.Count > 0)
            {
                content.OpenElement(19, "li");
                content.AddContent(20, (string)Locale["device_signature_documents_message", ProcessItem.UiCulture]);
                content.CloseElement();
            }
            if (ProcessItem.TargetAction == DeviceTargetAction.CheckIn)
            {
                content.OpenElement(21, "li");
                content.AddContent(22, (string)Locale["device_signature_data_message", ProcessItem.UiCulture]);
                content.CloseElement();
            }
            content.CloseElement();
            content.CloseElement();

            // The canvas is rendered only when documents exist. ConfirmButtonClicked checks the
            // same condition before touching _signatureCanvas, so the reference is only used when
            // it can have been captured.
            if (ProcessItem.Documents.Count > 0)
            {
                content.OpenElement(23, "div");
                content.AddAttribute(24, "class", "text-center");
                content.OpenComponent<SignatureCanvas>(25);
                content.AddComponentParameter(26, "Width", 700);
                content.AddComponentParameter(27, "Height", 400);
                content.AddComponentParameter(28, "ProcessItem", ProcessItem);
                // The reference is filled in after the canvas component has been created. It lets
                // the confirm handler query the canvas's contents.
                content.AddComponentReferenceCapture(29, value => _signatureCanvas = (SignatureCanvas)value);
                content.CloseComponent();
                content.CloseElement();
            }

            // The alert appears once a failed confirm has set _errorMessage and triggered a
            // rerender.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                content.OpenComponent<Alert>(30);
                content.AddComponentParameter(31, "Level", Alert.AlertLevel.Danger);
                content.AddAttribute(32, "ChildContent", (RenderFragment)(alert => alert.AddContent(33, _errorMessage)));
                content.CloseComponent();
            }

            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(34, "\r\n\r\n");

        builder.OpenComponent<DeviceFooter>(35);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<DxButton>(37);
            footer.AddComponentParameter(38, "CssClass", "device-btn");
            // AbortRequested carries no payload. The parent decides what aborting means.
            footer.AddComponentParameter(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbortRequested.InvokeAsync(null)));
            footer.AddComponentParameter(40, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(41, "SizeMode", (SizeMode?)SizeMode.Large);
            footer.AddComponentParameter(42, "Text", (string)Locale["abort", ProcessItem.UiCulture]);
            footer.CloseComponent();
            footer.AddMarkupContent(43, "\r\n    ");

            footer.OpenComponent<DxButton>(44);
            footer.AddComponentParameter(45, "CssClass", "device-btn");
            // The handler is async. EventCallback awaits it and rerenders this component once it
            // completes.
            footer.AddComponentParameter(46, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmButtonClicked));
            footer.AddComponentParameter(47, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(48, "SizeMode", (SizeMode?)SizeMode.Large);
            footer.AddComponentParameter(49, "Text", (string)Locale["confirm", ProcessItem.UiCulture]);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task ConfirmButtonClicked()
    {
        // if no documents were set (e.g. not in a personnel environment), the signature will be skipped
        if (ProcessItem.Documents.Count < 1)
        {
            // An empty string tells the parent the signature step was skipped, not that an empty
            // signature was drawn.
            await SignatureSet.InvokeAsync("");
            return;
        }

        // Two checks guard the result: the canvas must report strokes, and its exported data must
        // be non-empty. Both failures show the same localized message.
        if (await _signatureCanvas.SignatureIsEmpty())
        {
            _errorMessage = Locale["device_signature_empty_message", ProcessItem.UiCulture];
            // StateHasChanged runs through InvokeAsync so the rerender that shows the alert
            // happens on the renderer's synchronization context.
            await InvokeAsync(StateHasChanged);
            return;
        }

        var signatureData = await _signatureCanvas.GetSignatureData();

        if (string.IsNullOrEmpty(signatureData))
        {
            _errorMessage = Locale["device_signature_empty_message", ProcessItem.UiCulture];
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Only non-empty signature data reaches the parent here. The empty-string case comes only
        // from the no-documents path.
        await SignatureSet.InvokeAsync(signatureData);
    }
}
