/*
 * Presents a popup for importing persons from a CSV file. A DevExpress upload control posts the
 * chosen file to an absolute upload URL, using the custom drop zone and select button inside the
 * popup as its external targets. When the upload finishes, CsvImportService imports by the
 * uploaded file name. Only rows that passed validation become PersonListDto items passed to
 * OnClose. A ConstraintException turns into a warning toast and any other exception into an error
 * toast. Busy renders a spinner during the import. The footer offers a download of an example CSV
 * and a cancel button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;
using SyveTor.Shared.TransferObjects;
using SyveTor.Components.Shared;
using SyveTor.Services;
using System.Data;

namespace SyveTor.Components;

public class PersonImportDialog : ComponentBase
{
    [Parameter]
    public string? Caption { get; set; }

    [Inject]
    NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private CsvImportService Service { get; set; } = default!;

    [Inject]
    private SyveTor.Services.ToastService Toast { get; set; } = default!;
    [Inject] 
    private FileDownloadService DownloadService { get; set; }= default!;

    /// <summary>
    /// True once a file is selected; it hides the drop zone with display:none.
    /// </summary>
    private bool UploadVisible {get;set;}

    /// <summary>
    /// Bound to the popup's Visible parameter and updated back through VisibleChanged, so closing
    /// from the popup itself keeps it in sync.
    /// </summary>
    private bool ShowModal {get;set;}
    private bool Busy {get;set;}

    [Parameter]
    public EventCallback<IEnumerable<PersonListDto>> OnClose {get;set;}

    /// <summary>
    /// Resets UploadVisible so the drop zone reappears when the popup is opened again after an
    /// earlier selection.
    /// </summary>
    public void Show()
    {
        UploadVisible = false;
        ShowModal = true;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears Busy as well as visibility, so a reopened popup starts without the spinner.
    /// </summary>
    private async Task Hide()
    {
        Busy = false;
        ShowModal = false;
        await InvokeAsync(() => StateHasChanged());
    }

    private void SelectedFilesChanged(IEnumerable<UploadFileInfo> files)
    {
        // An empty selection gives false, which shows the drop zone again.
        UploadVisible = files.Any();
        InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// Called after the upload control reports that the file reached the server; the import locates
    /// it by e.FileInfo.Name.
    /// </summary>
    private async void OnFileUploaded(FileUploadEventArgs e)
    {
        Busy = true;
        try {
            var data = await Service.ImportPersonsAsync(e.FileInfo.Name);
            // Keeps only rows whose ValidationResult is valid; for example, 10 parsed rows with 2
            // invalid yield 8 DTOs. The Where/Select sequence is lazy and is evaluated when the
            // receiver enumerates it.
            await OnClose.InvokeAsync(data.Where(p => p.ValidationResult.IsValid).Select(p => new PersonListDto(p.EditDto)));
        } catch(ConstraintException ex) {
            Toast.ShowWarning(ex.Message);
        }
        catch(Exception ex) {
            Toast.ShowError(ex.Message);
        }
        // Reached after success or after either caught exception, so the spinner is cleared and
        // the popup closes in both cases.
        Busy = false;
        await Hide();
    }
    private string GetUploadUrl(string url)
    {
        // Resolves the relative path against the application's base URI, because the upload
        // control needs an absolute address.
        return NavigationManager.ToAbsoluteUri(url).AbsoluteUri;
    }

    private async Task GetExampleCsv()
    {
        // Sends the example content from the import service to the browser as a file named
        // import.csv.
        await DownloadService.DownloadFile(Service.GetExamplePersonCsv(), "import.csv");
    }    

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "ShowFooter", true);
        builder.AddComponentParameter(2, "HeaderText", "Personen importieren");
        // Escape and outside clicks are disabled, so only the close button or Abbruch dismisses
        // the popup.
        builder.AddComponentParameter(3, "CloseOnEscape", false);
        builder.AddComponentParameter(4, "CloseOnOutsideClick", false);
        builder.AddComponentParameter(5, "ShowCloseButton", true);
        builder.AddComponentParameter(6, "Visible", ShowModal);
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { ShowModal = value; }));
        builder.AddAttribute(8, "Content", (RenderFragment)(content => {
            content.OpenElement(9, "div");
            content.AddAttribute(10, "id", "file-dropzone");
            content.AddAttribute(11, "class", "card custom-drop-zone text-center");
            content.AddAttribute(12, "style", "padding: 15px;" + (UploadVisible ? "display: none" : ""));
            content.AddMarkupContent(13, "<span class=\"fa fa-file-upload fa-3x\"></span><br>\r\n            ");
            content.AddMarkupContent(14, "<span>Teilnehmer Import Datei (*.csv) hierhin ziehen</span><br>\r\n            ");
            content.AddMarkupContent(15, "<span class=\"m-1\">oder</span><br>\r\n            ");
            content.AddMarkupContent(16, "<button id=\"file-selectbutton\" class=\"btn border-primary btn-primary m-1\">Datei auswählen</button>");
            content.CloseElement();
            content.AddMarkupContent(17, "\r\n        ");
            content.OpenComponent<DxUpload>(18);
            content.AddComponentParameter(19, "Name", "file");
            content.AddComponentParameter(20, "ExternalSelectButtonCssSelector", "#file-selectbutton");
            content.AddComponentParameter(21, "ExternalDropZoneCssSelector", "#file-dropzone");
            // Limit in bytes, so files above 15,000,000 bytes are rejected by the control.
            content.AddComponentParameter(22, "MaxFileSize", 15000000);
            content.AddComponentParameter(23, "AllowMultiFileUpload", false);
            content.AddComponentParameter(24, "ExternalDropZoneDragOverCssClass", "custom-drag-over border-light text-white");
            content.AddComponentParameter(25, "FileUploaded", EventCallback.Factory.Create<FileUploadEventArgs>(this, OnFileUploaded));
            content.AddComponentParameter(26, "FileUploadError", EventCallback.Factory.Create<FileUploadErrorEventArgs>(this, args => {
                // The toast appends the server's response text to explain why the upload failed.
                Toast.ShowError("Datei kann nicht Hochgealden werden. Grund: " + args.RequestInfo.ResponseText);
            }));
            content.AddComponentParameter(27, "AllowedFileExtensions", new List<string> { ".csv" });
            content.AddComponentParameter(28, "UploadUrl", GetUploadUrl("api/upload/csvfile/"));
            content.AddComponentParameter(29, "SelectedFilesChanged", EventCallback.Factory.Create<IEnumerable<UploadFileInfo>>(this, SelectedFilesChanged));
            content.CloseComponent();
            // The spinner block is rendered only while Busy is true, which OnFileUploaded sets
            // before the import starts.
            if (Busy) {
                content.OpenElement(30, "div");
                content.AddAttribute(31, "class", "text-center");
                content.OpenComponent<Spinner>(32);
                content.CloseComponent();
                content.AddMarkupContent(33, "&nbsp;Arbeite ...\r\n            ");
                content.CloseElement();
            }
        }));
        builder.AddAttribute(34, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer => {
            footer.OpenComponent<DxButton>(35);
            footer.AddComponentParameter(36, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GetExampleCsv));
            footer.AddComponentParameter(38, "Text", "Beispiel");
            footer.AddComponentParameter(39, "IconCssClass", "fas fa-file-csv btn-icon");
            footer.CloseComponent();
            footer.AddMarkupContent(40, "\r\n        ");
            footer.OpenComponent<DxButton>(41);
            footer.AddComponentParameter(42, "RenderStyle", ButtonRenderStyle.Secondary);
            // Uses the popup's own close callback from the template context instead of setting
            // ShowModal directly.
            footer.AddComponentParameter(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, context.CloseCallback));
            footer.AddComponentParameter(44, "Text", "Abbruch");
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
