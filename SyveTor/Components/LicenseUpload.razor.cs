/*
 * Lets the user pick one .lic file with a visible button and sends it through a hidden DxUpload to
 * the app's license endpoint. A successful upload navigates back to the root page. A failure
 * stores a message built from the response's status and body text and shows it in a danger Alert
 * below the button.
 */
using SyveTor.Components.Shared;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Collections.Generic;

namespace SyveTor.Components;

public class LicenseUpload : ComponentBase
{
    #region Properties
    [Inject] private NavigationManager NavigationManager { get; set; }

    private string ErrorMessage { get; set; } = "";
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <button>
        // The button's id is the target of ExternalSelectButtonCssSelector below; renaming one
        // without the other leaves the button doing nothing.
        __builder.AddMarkupContent(0, "<button id=\"fileSelectButton\" class=\"btn btn-sm dx-btn btn-primary\">Lizenz hochladen</button>\r\n");
        #endregion
        #region <DxUpload>
        __builder.OpenComponent(1, typeof(DevExpress.Blazor.DxUpload));
        __builder.AddComponentParameter(2, "Name", "file");
        // The relative path is resolved against the app's base URI, so an app served under a
        // sub-path uploads to the endpoint under that sub-path.
        __builder.AddComponentParameter(3, "UploadUrl", GetUploadUrl("api/upload/license"));
        __builder.AddComponentParameter(4, "Visible", false);
        __builder.AddComponentParameter(5, "ExternalSelectButtonCssSelector", "#fileSelectButton");
        // Files outside the 100 to 5000 size range, files without the .lic extension, and more
        // than one file at a time are refused by the component's own settings.
        __builder.AddComponentParameter(6, "MinFileSize", 100);
        __builder.AddComponentParameter(7, "MaxFileSize", 5000);
        __builder.AddComponentParameter(8, "ShowFileList", false);
        __builder.AddComponentParameter(9, "AllowPause", false);
        __builder.AddComponentParameter(10, "AllowMultiFileUpload", false);
        __builder.AddComponentParameter(11, "FileUploaded", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DevExpress.Blazor.FileUploadEventArgs>(this, OnFileUploaded));
        __builder.AddComponentParameter(12, "FileUploadError", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DevExpress.Blazor.FileUploadErrorEventArgs>(this, OnFileUploadError));
        __builder.AddComponentParameter(13, "AllowedFileExtensions", new List<string> { ".lic" });
        __builder.CloseComponent();
        #endregion
        #region <if>
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            #region <Alert>
            __builder.OpenComponent(14, typeof(Alert));
            __builder.AddComponentParameter(15, "Level", Alert.AlertLevel.Danger);
            __builder.AddAttribute(16, "ChildContent", (RenderFragment)(__builder2 => {
                __builder2.AddContent(17, ErrorMessage);
            }
            ));
            __builder.CloseComponent();
            #endregion
        }
        #endregion
    }

    private string GetUploadUrl(string url)
    {
        return NavigationManager.ToAbsoluteUri(url).AbsoluteUri;
    }

    private void OnFileUploaded(FileUploadEventArgs e)
    {
        // forceLoad false keeps the navigation inside the running app, and replace false adds a
        // browser history entry.
        NavigationManager.NavigateTo("/", false, false);
    }

    private void OnFileUploadError(FileUploadErrorEventArgs e)
    {
        // For example, status text "Bad Request" with response text "invalid file" gives "Fehler
        // beim Upload: Bad Request: invalid file". An empty response text leaves only the status
        // part.
        ErrorMessage = "Fehler beim Upload: " + e.RequestInfo.StatusText;
        if (e.RequestInfo.ResponseText != "")
        {
            ErrorMessage = ErrorMessage + ": " + e.RequestInfo.ResponseText;
        }
        // Queues a re-render through the component's dispatcher, so the Alert with the new message
        // appears.
        InvokeAsync(StateHasChanged);
    }
}
