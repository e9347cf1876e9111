/*
 * Code-behind of a Blazor form for editing one document and its per-language files. On first
 * render it loads the selectable document types and all languages. Each time parameters are set,
 * it reads the edit DTO for Id and builds a new EditContext around it. Upload and delete handlers
 * change files through DocumentService and then re-run that parameter step, so _value, Ctx and the
 * files-tab icon are rebuilt together. A parent calls Submit to save and is told the saved ID
 * through OnAfterSave.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

/// <summary>
/// Dokument Wartungsformular.
/// </summary>
public partial class DocumentForm : ComponentBase
{
    [Parameter]
    public int Id { get; set; }

    [Parameter]
    public bool ShowButtons { get; set; } = true;

    [Parameter]
    public EventCallback OnUploadStarted { get; set; }

    [Parameter]
    public EventCallback OnUploadFinished { get; set; }

    [Parameter]
    public EventCallback<int> OnAfterSave { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private ToastService Toaster { get; set; }

    [Inject]
    private DocumentService Service { get; set; }

    [Inject]
    private LicenseService License { get; set; }

    [Inject]
    private LanguageService LanguageService { get; set; }

    [Inject]
    private FileDownloadService DownloadService { get; set; }

    private IReadOnlyCollection<ListLanguageDto> _languages = new List<ListLanguageDto>();
    private string _filesTabIconCssClass = "";
    private EditDocumentDto _value;
    private bool _showDeleteDialog;
    private int _deleteLanguage;

    private IList<EnumWrapper<DocumentType>> DocumentTypeValues { get; set; }

    private FileUploadErrorEventArgs UploadError { get; set; }

    /// <summary>
    /// Gets a value indicating if the UI is disabled or set to read-only mode.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    private bool Busy { get; set; }

    public EditContext Ctx { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        // Only these three types are offered in the type selection, not every DocumentType value.
        List<DocumentType> types = new List<DocumentType> { DocumentType.ManualSafetyInstructions, DocumentType.SignSafetyInstructions, DocumentType.VideoSafetyInstructions };

        // Init Typen
        DocumentTypeValues = EnumWrapper<DocumentType>.GetValues(types);

        // Init Sprachen
        _languages = await LanguageService.LoadAllAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Get Edit DTO
        _value = await Service.CreateEditDto(Id);
        // A new EditContext per load resets modification tracking, because it is bound to the
        // freshly read _value instance.
        Ctx = new EditContext(_value);

        // This uses _languages, which OnInitializedAsync has already filled, because Blazor awaits
        // it before running the parameter step.
        UpdateFilesTabIconCssClass();
    }

    private async Task OnFileUploaded(FrxUploadEventArgs e)
    {
        try
        {
            await Service.AddOrUpdateReportFile(_value, e.FileInfo.Name, e.LanguageId);
            await OnUploadFinished.InvokeAsync();
            // The files tab lists the uploaded file: the document is read again with its files.
            await OnParametersSetAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (ServiceException ex)
        {
            Toaster.ShowError(ex.Message);
        }

        // Runs after success or a ServiceException; any other exception leaves the handler before
        // this line and Busy unchanged.
        Busy = false;
    }

    private async Task OnVideoUploaded(FrxUploadEventArgs e)
    {
        try
        {
            await Service.AddOrUpdateVideoFile(_value, e.FileInfo.Name, e.LanguageId);
            await OnUploadFinished.InvokeAsync();
            await OnParametersSetAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (ServiceException ex)
        {
            Toaster.ShowError(ex.Message);
        }

        Busy = false;
    }

    /// <summary>
    /// Only the counts are compared, not which languages have files. Example: with 3 languages, 0
    /// files gives the red icon, 2 files the yellow one and 3 files no icon.
    /// </summary>
    private void UpdateFilesTabIconCssClass()
    {
        // No files
        if (_value.Files.Any() == false)
        {
            _filesTabIconCssClass = "text-danger fas fa-circle-exclamation";
            return;
        }

        // Check if files are missing for a language
        if (_value.Files.Count == _languages.Count)
        {
            _filesTabIconCssClass = "";
            return;
        }

        _filesTabIconCssClass = "text-warning fas fa-circle-exclamation";
    }

    /// <summary>
    /// Service errors are shown as a toast; _value is not read again here.
    /// </summary>
    private async Task DeleteFile(int languageId)
    {
        try
        {
            await Service.DeleteFileAsync(Id, languageId);

            await InvokeAsync(StateHasChanged);
        }
        catch (ServiceException ex)
        {
            Toaster.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Public so a parent can trigger saving, for example when ShowButtons hides the form's own
    /// buttons.
    /// </summary>
    public async Task<int> Submit()
    {
        int ret = 0;

        try
        {
            // Save object and return resulting ID
            int saveId = await Service.SaveEditDto(Id, _value);
            // Marks the saved state as the new baseline, so the form no longer counts as modified.
            Ctx.MarkAsUnmodified();
            Toaster.ShowInfo("Dokument erfolgreich gespeichert.");

            await OnAfterSave.InvokeAsync(saveId);

            // Returns _value.Id, while OnAfterSave receives the ID from SaveEditDto; on any
            // failure the method returns 0.
            ret = _value.Id;
        }
        catch (Exception ex)
        {
            Toaster.ShowError(ex.Message);
        }

        return ret;
    }

    /// <summary>
    /// Closes the delete dialog; only a confirmed close (submit true) deletes the file of the given
    /// language.
    /// </summary>
    private async Task OnDeleteDialogCloseAsync(bool submit, int languageId)
    {
        if (submit)
        {
            await Service.DeleteFileAsync(Id, languageId);
            // The files tab no longer lists the deleted file: the document is read again with its files.
            await OnParametersSetAsync();
        }

        _showDeleteDialog = false;
        await InvokeAsync(StateHasChanged);
    }
}
