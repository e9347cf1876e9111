/*
 * Lets the user upload a license file through a hidden DxUpload opened by a separate button, then
 * returns to the start page on success or shows the server's error in an alert. The upload
 * component finds that button through the CSS selector matching its fixed id, and its two
 * callbacks either navigate away or set ErrorMessage and trigger a re-render.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared
{
    public class LicenseUpload : ComponentBase
    {
        [Inject]
        private NavigationManager? NavigationManager { get; set; }

        private string ErrorMessage { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<button id=\"fileSelectButton\" class=\"btn btn-sm dx-btn btn-primary\">Lizenz hochladen</button>");
            builder.OpenComponent<DxUpload>(1);
            builder.AddComponentParameter(2, "Name", "file");
            // The relative API path is turned into an absolute URL against the app's base address.
            builder.AddComponentParameter(3, "UploadUrl", GetUploadUrl("api/upload/license"));
            builder.AddComponentParameter(4, "Visible", false);
            builder.AddComponentParameter(5, "ExternalSelectButtonCssSelector", "#fileSelectButton");
            // Uploads are limited to one file with the .lic extension and a size between these two
            // bounds.
            builder.AddComponentParameter(6, "MinFileSize", 100);
            builder.AddComponentParameter(7, "MaxFileSize", 5000);
            builder.AddComponentParameter(8, "ShowFileList", false);
            builder.AddComponentParameter(9, "AllowPause", false);
            builder.AddComponentParameter(10, "AllowMultiFileUpload", false);
            builder.AddComponentParameter(11, "FileUploaded", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploaded));
            builder.AddComponentParameter(12, "FileUploadError", EventCallback.Factory.Create<FileUploadErrorEventArgs>(this, OnFileUploadError));
            builder.AddComponentParameter(13, "AllowedFileExtensions", new List<string> { ".lic" });
            builder.CloseComponent();

            // The alert only appears after a failed upload has set ErrorMessage.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenComponent<Alert>(14);
                builder.AddComponentParameter(15, "Level", Alert.AlertLevel.Danger);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, ErrorMessage)));
                builder.CloseComponent();
            }
        }

        private string GetUploadUrl(string url) => NavigationManager!.ToAbsoluteUri(url).AbsoluteUri;

        private void OnFileUploaded(FileUploadEventArgs e)
        {
            // Navigates within the app to the root without a full page reload and without
            // replacing the history entry.
            NavigationManager!.NavigateTo("/", false, false);
        }

        private void OnFileUploadError(FileUploadErrorEventArgs e)
        {
            // StatusText is always included; ResponseText is appended after a colon only when it
            // is non-empty.
            ErrorMessage = "Fehler beim Upload: " + e.RequestInfo.StatusText;

            if (e.RequestInfo.ResponseText != "")
                ErrorMessage += ": " + e.RequestInfo.ResponseText;

            // Schedules a re-render on the component's dispatcher so the new message shows.
            InvokeAsync(StateHasChanged);
        }
    }
}
