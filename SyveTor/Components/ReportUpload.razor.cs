/*
 * Provides a single-file upload of .frx reports for one language. A hidden DxUpload is opened by a
 * visible button matched through a CSS id selector, and it posts the file to api/upload/frxfile.
 * Three private fields drive rendering: busy swaps the button for a disabled spinner during a
 * transfer, maxFileSizeSurpassed shows a size alert, and uploadError shows the server's message.
 * Starting an upload clears both alerts and sets busy, and success or error clears busy again.
 * Parents hear of the start through OnUploadStarted and of completion through FileUploaded, which
 * also carries LanguageId.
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
    public class ReportUpload : ComponentBase
    {
        /// <summary>
        /// Holds the last failure reported by DxUpload. When it is non-null the render shows its
        /// status or response text, and the next upload start sets it back to null.
        /// </summary>
        FileUploadErrorEventArgs uploadError;

        /// <summary>
        /// Set when a selected file exceeds MaxFileSize. Only the next upload start resets it.
        /// </summary>
        private bool maxFileSizeSurpassed;

        /// <summary>
        /// True from upload start until success or error. While it is set, the rendered button has
        /// no id, so the external selector matches nothing and no new file can be picked.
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
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ToastService Toast { get; set; }

        /// <summary>
        /// Size limit in bytes, passed to DxUpload and checked in SelectedFilesChanged. 10485760 is
        /// 10 × 1048576, so the alert reads 10 MB.
        /// </summary>
        int MaxFileSize = 10485760;

        private string buttonId;

        protected override void OnParametersSet()
        {
            // The id is derived from LanguageId so that several instances on one page get distinct
            // buttons. For example, LanguageId 3 gives upload_btn_3, which DxUpload finds through
            // the selector #upload_btn_3.
            buttonId = $"upload_btn_{LanguageId:d}";
        }

        void OnFileUploadError(FileUploadErrorEventArgs e)
        {
            uploadError = e;
            busy = false;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stops at the first file over the limit and raises the alert. Files at or under the limit
        /// leave the flag unchanged, so an earlier alert stays until an upload starts.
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

            // The spinner is rendered before the parent's callback runs, so it shows even while
            // that callback is still working.
            await InvokeAsync(StateHasChanged);

            if (OnUploadStarted.HasDelegate)
                await OnUploadStarted.InvokeAsync();
        }

        string GetUploadUrl()
        {
            // Resolves the relative path against the app's base URI, so the endpoint follows
            // wherever the app is hosted.
            return NavigationManager.ToAbsoluteUri("api/upload/frxfile").AbsoluteUri;
        }

        async Task OnFileUploaded(FileUploadEventArgs e)
        {

            Toast.ShowInfo($"Datei '{e.FileInfo.Name}' erfolgreich hochgeladen.");
            
            busy = false;
            
            await InvokeAsync(StateHasChanged);

            // The event args pass on the file info plus this component's LanguageId, so one
            // handler can serve several language-specific instances.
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
            __builder.AddComponentParameter(8, "AllowedFileExtensions", new List<string> { ".frx" });
            __builder.AddComponentParameter(9, "UploadUrl", GetUploadUrl());
            __builder.AddComponentParameter(10, "FileUploadError", EventCallback.Factory.Create<FileUploadErrorEventArgs>(this, OnFileUploadError));
            __builder.AddComponentParameter(11, "FileUploadStarted", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploadStarted));
            __builder.AddComponentParameter(12, "FileUploaded", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploaded));
            __builder.AddComponentParameter(13, "SelectedFilesChanged", EventCallback.Factory.Create<IEnumerable<UploadFileInfo>>(this, SelectedFilesChanged));
            __builder.CloseComponent();

            // There are three button states: disabled without a spinner when Enabled is false,
            // disabled with a spinner while busy, and otherwise the clickable button carrying the
            // id. Only the last one matches DxUpload's selector.
            if (Enabled)
            {
                if (busy)
                {
                    __builder.OpenElement(14, "button");
                    __builder.AddAttribute(15, "class", "btn-icon btn btn-sm dx-btn btn-outline-secondary");
                    __builder.AddAttribute(16, "disabled");
                    __builder.OpenComponent<Spinner>(17);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(18, "&nbsp;Datei hochladen");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(19, "button");
                    __builder.AddAttribute(20, "id", buttonId);
                    __builder.AddAttribute(21, "class", "btn btn-sm dx-btn btn-outline-secondary");
                    __builder.AddMarkupContent(22, "<span class=\"fas fa-file-upload btn-icon\"></span>Datei hochladen");
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.AddMarkupContent(23, "<button class=\"btn-icon btn btn-sm dx-btn btn-primary\" disabled>Datei hochladen</button>");
            }

            if (maxFileSizeSurpassed)
            {
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "mt-sm-3");
                __builder.OpenComponent<Alert>(26);
                __builder.AddComponentParameter(27, "Level", Alert.AlertLevel.Danger);
                __builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(29, "Die angebende Datei ist zu groß! Es sind nur ");
                    // Integer division turns the byte limit into whole megabytes: 10485760 /
                    // 1048576 = 10.
                    content.AddContent(30, MaxFileSize / 1048576);
                    content.AddContent(31, " MB erlaubt.");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            if (uploadError != null)
            {
                __builder.OpenElement(32, "div");
                __builder.AddAttribute(33, "class", "mt-sm-3");
                __builder.OpenComponent<Alert>(34);
                __builder.AddComponentParameter(35, "Level", Alert.AlertLevel.Danger);
                __builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
                {
                    // StatusText is preferred. When it is null or empty, the response text is
                    // shown instead.
                    if (!string.IsNullOrEmpty(uploadError.RequestInfo.StatusText))
                        content.AddContent(37, uploadError.RequestInfo.StatusText);
                    else
                        content.AddContent(38, uploadError.RequestInfo.ResponseText);
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

    }

    /// <summary>
    /// Upload event args extended with the language the file was uploaded for, so FileUploaded
    /// handlers know which language it belongs to.
    /// </summary>
    public class FrxUploadEventArgs : FileUploadEventArgs
    {

        public int LanguageId { get; init; }

        public FrxUploadEventArgs(UploadFileInfo fileInfo, int languageId) : base(fileInfo)
        {
            LanguageId = languageId;
        }
    }

}
