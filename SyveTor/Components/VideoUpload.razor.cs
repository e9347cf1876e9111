/*
 * Provides a single-file upload of .mp4 videos for one language. A hidden DxUpload is opened by a
 * visible button found through a CSS id selector, and it sends the file in chunks to
 * api/upload/videofile. The busy field swaps the button for a disabled spinner during a transfer,
 * maxFileSizeSurpassed shows a size alert, and uploadError shows the server's message. Starting an
 * upload clears both alerts and sets busy, and success or error clears busy. Parents are told
 * through OnUploadStarted and FileUploaded, whose args include LanguageId.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DevExpress.Blazor;
using SyveTor.Services;
using System.Collections.Generic;
using SyveTor.Components.Shared;

namespace SyveTor.Components
{
    public class VideoUpload : ComponentBase
    {
        /// <summary>
        /// Holds the last failure reported by DxUpload. When it is non-null, the error alert is
        /// rendered, and the next upload start clears it.
        /// </summary>
        FileUploadErrorEventArgs uploadError;

        /// <summary>
        /// Set by SelectedFilesChanged when a file is too large. Only an upload start resets it.
        /// </summary>
        private bool maxFileSizeSurpassed;

        /// <summary>
        /// True between upload start and success or error. While it is set, the rendered button
        /// lacks the id, so DxUpload's selector finds no button to open.
        /// </summary>
        private bool busy;

        /// <summary>
        /// Wird ausgelöst, sobald der Upload beginnt
        /// </summary>
        [Parameter]
        public EventCallback OnUploadStarted { get; set; }

        /// <summary>
        /// Wird ausgelöst, sobald die Datei hochgeladen wurde
        /// </summary>
        [Parameter]
        public EventCallback<FrxUploadEventArgs> FileUploaded { get; set; }

        /// <summary>
        /// Legt fest, ob der Dialog angezeigt werden kann
        /// </summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Legt fest, für welche Sprache der Upload erfolgen soll
        /// </summary>
        [Parameter]
        public int LanguageId { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;
        
        [Inject]
        private ToastService Toast { get; set; } = default!;

        /// <summary>
        /// Computed on every access: 1024 × 1024 × 100 = 104857600 bytes, or 100 MB. The same value
        /// feeds DxUpload, the selection check and the alert text.
        /// </summary>
        private int MaxFileSize => 1024 * 1024 * 100;

        private string buttonId = default!;

        protected override void OnParametersSet()
        {
            // Ties the button id to LanguageId so that instances for different languages do not
            // share a selector. For example, LanguageId 1 gives upload_btn_1.
            buttonId = $"upload_btn_{LanguageId:d}";
        }

        void OnFileUploadError(FileUploadErrorEventArgs e)
        {
            uploadError = e;
            busy = false;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns at the first oversized file after raising the alert. If every file is within the
        /// limit, the flag keeps its previous value.
        /// </summary>
        void SelectedFilesChanged(IEnumerable<UploadFileInfo> files)
        {

            foreach (var file in files)
            {
                if (file.Size > MaxFileSize)
                {
                    maxFileSizeSurpassed = true;
                    InvokeAsync(StateHasChanged);
                    return;
                }
            }

        }

        async Task OnFileUploadStarted(FileUploadEventArgs e)
        {
            // A new upload clears the size alert and any error from an earlier
            // failure.
            maxFileSizeSurpassed = false;
            uploadError = null;
            busy = true;

            // The busy state is rendered before the parent's OnUploadStarted runs, so the spinner
            // appears at once.
            await InvokeAsync(StateHasChanged);

            if (OnUploadStarted.HasDelegate)
                await OnUploadStarted.InvokeAsync();
        }

        string GetUploadUrl()
        {
            // Resolved against the app's base URI, so the endpoint stays correct wherever the app
            // is hosted.
            return NavigationManager.ToAbsoluteUri("api/upload/videofile").AbsoluteUri;
        }

        async Task OnFileUploaded(FileUploadEventArgs e)
        {

            Toast.ShowInfo($"Datei '{e.FileInfo.Name}' erfolgreich hochgeladen.");
            
            busy = false;
            
            await InvokeAsync(StateHasChanged);

            if (FileUploaded.HasDelegate)
                await FileUploaded.InvokeAsync(new FrxUploadEventArgs(e.FileInfo, LanguageId));
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxUpload>(0);
            __builder.AddComponentParameter(1, "Name", "file");
            __builder.AddComponentParameter(2, "MaxFileSize", MaxFileSize);
            __builder.AddComponentParameter(3, "Visible", false);
            __builder.AddComponentParameter(4, "ExternalSelectButtonCssSelector", $"#{buttonId}");
            __builder.AddComponentParameter(5, "AllowMultiFileUpload", false);
            __builder.AddComponentParameter(6, "ShowFileList", false);
            __builder.AddComponentParameter(7, "AllowPause", false);
            __builder.AddComponentParameter(8, "AllowedFileExtensions", new List<string> { ".mp4" });
            __builder.AddComponentParameter(9, "UploadUrl", GetUploadUrl());
            // Files are sent in pieces of 1000000 bytes. A file at the 100 MB limit therefore
            // takes 105 chunks: 104857600 / 1000000, rounded up.
            __builder.AddComponentParameter(10, "ChunkSize", 1000000);
            __builder.AddComponentParameter(11, "FileUploadError", EventCallback.Factory.Create<FileUploadErrorEventArgs>(this, OnFileUploadError));
            __builder.AddComponentParameter(12, "FileUploadStarted", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploadStarted));
            __builder.AddComponentParameter(13, "FileUploaded", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploaded));
            __builder.AddComponentParameter(14, "SelectedFilesChanged", EventCallback.Factory.Create<IEnumerable<UploadFileInfo>>(this, SelectedFilesChanged));
            __builder.CloseComponent();

            // When disabled, a plain disabled button is shown. While busy, a disabled spinner
            // button without an id is shown. Otherwise the id-bearing button that opens the file
            // dialog is shown.
            if (Enabled)
            {
                if (busy)
                {
                    __builder.OpenElement(15, "button");
                    __builder.AddAttribute(16, "class", "btn-icon btn btn-sm dx-btn btn-outline-secondary");
                    __builder.AddAttribute(17, "disabled");
                    __builder.OpenComponent<Spinner>(18);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(19, "&nbsp;Video hochladen");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(20, "button");
                    __builder.AddAttribute(21, "id", buttonId);
                    __builder.AddAttribute(22, "class", "btn btn-sm dx-btn btn-outline-secondary");
                    __builder.AddMarkupContent(23, "<span class=\"fas fa-file-upload btn-icon\"></span>Video hochladen");
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.AddMarkupContent(24, "<button class=\"btn-icon btn btn-sm dx-btn btn-primary\" disabled>Video hochladen</button>");
            }

            if (maxFileSizeSurpassed)
            {
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "mt-sm-3");
                __builder.OpenComponent<Alert>(27);
                __builder.AddComponentParameter(28, "Level", Alert.AlertLevel.Danger);
                __builder.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(30, "Das angebende Video ist zu groß! Es sind nur ");
                    // Dividing twice by 1024 turns 104857600 bytes back into 100 for the message.
                    content.AddContent(31, MaxFileSize / 1024 / 1024);
                    content.AddContent(32, " MB erlaubt.");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            if (uploadError != null)
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "mt-sm-3");
                __builder.OpenComponent<Alert>(35);
                __builder.AddComponentParameter(36, "Level", Alert.AlertLevel.Danger);
                __builder.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                {
                    // Falls back from StatusText to ResponseText, and then to a generic Fehler
                    // block when both are null or empty, so the alert always has content.
                    if (!string.IsNullOrEmpty(uploadError.RequestInfo.StatusText))
                        content.AddContent(38, uploadError.RequestInfo.StatusText);
                    else if (!string.IsNullOrEmpty(uploadError.RequestInfo.ResponseText))
                        content.AddContent(39, uploadError.RequestInfo.ResponseText);
                    else
                        content.AddMarkupContent(40, "<div>Fehler</div>");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
        
    }

}
