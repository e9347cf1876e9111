/*
 * Provides a popup dialog in which the user takes a photo from a camera video feed or uploads an
 * image file, previews it on a canvas and receives the result as a string through OnClose. Video,
 * canvas and frame handling live in a JavaScript module that is imported on first render. .NET
 * calls into that module with element ids and a DotNetObjectReference, so the script can call
 * ProcessImage back. _enableEditing switches between capture mode (capture button and file input,
 * Ok disabled) and captured mode (reset button, Ok enabled). Show opens the dialog, and Ok runs
 * saveFrame before OnClose receives the stored string.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SyveTor.Components;

public class TakePhotoDialog : ComponentBase
{
    /// <summary>
    /// Invoked with _imageBase64String only when Ok is chosen; Abbrechen just hides the popup.
    /// </summary>
    [Parameter] public EventCallback<string> OnClose { get; set; }

    [Inject]
    private IJSRuntime Js { get; set; }

    /// <summary>
    /// Data URL of an uploaded file, bound to the hidden img whose id is passed to setFrame.
    /// </summary>
    private string _uploadPic = string.Empty;
    /// <summary>
    /// Filled only by ProcessImage; Show resets it to empty.
    /// </summary>
    private string _imageBase64String = string.Empty;
    private bool _showModal = false;
    private bool _enableEditing = true;
    /// <summary>
    /// Stays null until the import in OnAfterRenderAsync completes.
    /// </summary>
    private IJSObjectReference _module;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddAttribute(1, "HeaderText", "Foto aufnehmen");
        builder.AddAttribute(2, "ShowFooter", true);
        builder.AddAttribute(3, "Visible", _showModal);
        builder.AddAttribute(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showModal = value));
        builder.AddAttribute(5, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
        {
            // The 320x240 video sits under an absolutely positioned canvas: 180 px wide plus two
            // 70 px translucent borders, 180 + 70 + 70 = 320, so the overlay spans the video's
            // full width.
            body.AddMarkupContent(6, "<div style=\"position: relative\"><video id=\"videoFeed\" width=\"320\" height=\"240\" style=\"display: relative; background-color: #ddd;\"></video>\r\n            <canvas id=\"currentFrame\" width=\"180\" height=\"240\" style=\"position: absolute; left: 0px; top: 0;z-index: 10; border-left: 70px solid rgba(255,255,255,0.7);border-right: 70px solid rgba(255,255,255,0.7);\"></canvas></div>\r\n        <br>");
            if (_enableEditing)
            {
                body.OpenElement(7, "button");
                body.AddAttribute(8, "id", "CaptureFrame");
                body.AddAttribute(9, "class", "btn btn-primary mb-3 mr-1");
                body.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CaptureFrame));
                body.AddMarkupContent(11, "<span class=\"fas fa-camera btn-icon\"></span>aufnehmen\r\n            ");
                body.CloseElement();
                body.AddMarkupContent(12, "\r\n            ");
                body.OpenComponent<InputFile>(13);
                body.AddAttribute(14, "class", "btn-primary btn mb-3");
                body.AddAttribute(15, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelection));
                body.CloseComponent();
            }
            else
            {
                body.OpenElement(16, "button");
                body.AddAttribute(17, "id", "ResetFrame");
                body.AddAttribute(18, "class", "btn btn-primary mb-3");
                body.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFrame));
                body.AddMarkupContent(20, "<span class=\"fas fa-times btn-icon\"></span>zurücksetzen\r\n            ");
                body.CloseElement();
            }

            body.OpenElement(21, "img");
            body.AddAttribute(22, "src", _uploadPic);
            body.AddAttribute(23, "id", "uploadFrame");
            // The img is never displayed; it only serves as the element handed to setFrame.
            body.AddAttribute(24, "hidden");
            body.AddAttribute(25, "alt", "photo");
            body.CloseElement();
        }));
        builder.AddAttribute(26, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenComponent<DxButton>(27);
            footer.AddAttribute(28, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddAttribute(29, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Submit(true)));
            footer.AddAttribute(30, "Text", "Ok");
            // Enabled only after a frame was captured or a file was loaded.
            footer.AddAttribute(31, "Enabled", !_enableEditing);
            footer.CloseComponent();

            footer.AddMarkupContent(32, "\r\n        ");

            footer.OpenComponent<DxButton>(33);
            footer.AddAttribute(34, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddAttribute(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Submit(false)));
            footer.AddAttribute(36, "Text", "Abbrechen");
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Resets the dialog to capture mode; it re-renders through InvokeAsync, so a parent can call
    /// it directly.
    /// </summary>
    public void Show()
    {
        _imageBase64String = "";
        _showModal = true;
        _enableEditing = true;
        InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// After the first render, every render with the popup visible calls startVideo again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./js/site.takephoto.js");
        }

        if (_module != null)
        {
            if (_showModal)
            {
                await _module.InvokeVoidAsync("startVideo", "videoFeed");
            }
        }
    }

    private async Task OnFileSelection(InputFileChangeEventArgs e)
    {
        // 15728640 is 15 × 1024 × 1024, so OpenReadStream throws for files larger than 15 MiB.
        var fileContent = new StreamContent(e.File.OpenReadStream(15728640));
        var bytes = await fileContent.ReadAsByteArrayAsync();

        // For a PNG this yields "data:image/png;base64," followed by the encoded bytes.
        _uploadPic = $"data:{e.File.ContentType};base64,{Convert.ToBase64String(bytes)}";

        // Renders first so the img src is in the DOM before setFrame is called with its id.
        await InvokeAsync(StateHasChanged);

        await _module.InvokeAsync<string>("setFrame", "uploadFrame", "currentFrame");
        _enableEditing = false;
        await InvokeAsync(StateHasChanged);
    }

    private async Task CaptureFrame()
    {
        // No explicit re-render is needed, because the EventCallback with this receiver re-renders
        // after the handler and shows the reset button and the enabled Ok.
        await _module.InvokeAsync<string>("getFrame", "videoFeed", "currentFrame", DotNetObjectReference.Create(this));
        _enableEditing = false;
    }
    private async Task ResetFrame()
    {
        await _module.InvokeAsync<string>("resetFrame", "videoFeed", "currentFrame", DotNetObjectReference.Create(this));
        _enableEditing = true;
    }
    /// <summary>
    /// Called only from Submit when Ok is pressed.
    /// </summary>
    private async Task SaveFrame()
    {
        await _module.InvokeAsync<string>("saveFrame", "videoFeed", "currentFrame", DotNetObjectReference.Create(this));
        _enableEditing = false;
    }

    /// <summary>
    /// The name exposed to the script; the string is stored and later passed to OnClose.
    /// </summary>
    [JSInvokable("ProcessImage")]
    public void ProcessImage(string imageString)
    {
        _imageBase64String = imageString;
    }

    private async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            await _module.DisposeAsync();
        }
    }

    /// <summary>
    /// true saves the frame, reports the string through OnClose and hides the popup; false only
    /// hides it.
    /// </summary>
    private async Task Submit(bool submit)
    {
        if (submit)
        {
            // Awaited before OnClose, so any string the script returns through ProcessImage during
            // saveFrame is already stored.
            await SaveFrame();
            await OnClose.InvokeAsync(_imageBase64String);
            _showModal = false;
        }
        else
        {
            _showModal = false;
        }
        await InvokeAsync(StateHasChanged);
    }
}
