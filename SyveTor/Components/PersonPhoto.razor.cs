/*
 * Shows a person's photo in an img element that starts with a placeholder picture and, after the
 * first render, gets its content through JavaScript. SetImageUsingStreamingAsync wraps PhotoBin in
 * a stream and calls the "setImageUsingStreaming" function, or calls "resetImage" when there are
 * no bytes. Photo is not read here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SyveTor.Components;

public partial class PersonPhoto : ComponentBase
{
    /// <summary>
    /// The same id goes to JavaScript to locate the element, so it must match the img attribute.
    /// </summary>
    private const string IMG_ID = "PhotoImg";

    [Parameter] public string? Photo { get; set; }
    [Parameter] public byte[]? PhotoBin { get; set; }

    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "id", IMG_ID);
        builder.AddAttribute(2, "alt", "Photo");
        builder.AddAttribute(3, "src", "/img/nopicture.jpg");
        builder.AddAttribute(4, "class", "img-fluid rounded");
        builder.AddAttribute(5, "style", "max-width:120px;");
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render triggers the call, so later changes to PhotoBin are not pushed to
        // the image.
        if (firstRender)
        {
            await SetImageUsingStreamingAsync();
        }
    }

    private async Task SetImageUsingStreamingAsync()
    {
        // A null PhotoBin becomes an empty stream, which leads to the resetImage branch.
        var memoryStream = new MemoryStream(PhotoBin ?? Array.Empty<byte>());
        var streamRef = new DotNetStreamReference(stream: memoryStream);

        if (memoryStream.Length > 0)
        {
            await Js.InvokeVoidAsync("setImageUsingStreaming", IMG_ID, streamRef);
        }
        else
        {
            await Js.InvokeVoidAsync("resetImage", IMG_ID);
        }
    }
}
