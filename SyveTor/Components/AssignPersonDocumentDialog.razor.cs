/*
 * Implements a DevExpress popup that lists the documents an attendee needs or already holds, lets
 * staff assign or expire them manually, and can start a signing session on a signature tablet. The
 * attendee arrives as a cascading parameter. OnInitialized loads the tablets for the attendee's
 * event location and builds the header, and every render fetches the tablet list again. Show loads
 * the document list and resets the change flag. The assign and expire buttons store a document id
 * and open a confirmation RequestDialog, whose answer arrives in RequestAssignSubmit or
 * RequestExpireSubmit; those call PersonDocumentService and then reload the list. When the popup
 * closes, OnClose tells the parent whether anything was attempted.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SyveTor.Components;

public class AssignPersonDocumentDialog : ComponentBase
{
    /// <summary>
    /// Both references are filled by AddComponentReferenceCapture in RenderContent, so they stay
    /// null until the popup content has been rendered.
    /// </summary>
    protected RequestDialog RequestDialog;
    protected RequestDialog RequestDialogExpire;

    protected bool ShowModal { get; set; }
    protected IList<AssignPersonDocumentDto> Items { get; set; }

    protected IEnumerable<DeviceDto> Devices { get; set; }

    /// <summary>
    /// With reloadList set, the list is fetched again from the device state before it is returned;
    /// RenderContent calls this once with true for the null check and once without for the loop,
    /// which gives one fetch per render.
    /// </summary>
    IEnumerable<DeviceDto> GetDeviceList(bool reloadList = false)
    {
        if (reloadList)
        {
            LoadDevices();
        }

        return Devices;
    }

    private string _headerText  = string.Empty;

    [CascadingParameter(Name = "Attendee")]
    protected Attendee Attendee { get; set; }

    AssignPersonDocumentDto _selectedItem;
    /// <summary>
    /// Setting the value also queues a re-render through InvokeAsync.
    /// </summary>
    protected AssignPersonDocumentDto SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            InvokeAsync(StateHasChanged);
        }
    }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Inject]
    private ToastService Toast { get; set; }

    [Inject]
    private PersonDocumentService Service { get; set; }

    [Inject]
    private DeviceService DeviceService { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthState { get; set; }

    /// <summary>
    /// LoadDevices dereferences Attendee.Event, so the attendee must already be cascaded at this
    /// point; the header text is built only here and does not follow later attendee changes.
    /// </summary>
    protected override void OnInitialized()
    {
        LoadDevices();
        _headerText = $"Dokumente zu {Attendee?.FirstName} {Attendee?.LastName} zuweisen";
        base.OnInitialized();
    }

    /// <summary>
    /// Becomes true on any assign or expire call that reaches the service, even a failed one; Show
    /// resets it, and both closing paths pass it to OnClose.
    /// </summary>
    bool _changes = false;
    /// <summary>
    /// Holds the document id between opening a confirmation dialog and receiving its answer; 0
    /// means no selection, and Assign or Expire then return immediately.
    /// </summary>
    int _selectedDocId;

    /// <summary>
    /// A "no" answer clears the stored id; a "yes" answer assigns the stored id.
    /// </summary>
    protected async Task RequestAssignSubmit(bool submit)
    {
        if (!submit)
        {
            _selectedDocId = 0;
            return;
        }

        await AssignDocument(_selectedDocId);
    }

    protected async Task RequestExpireSubmit(bool submit)
    {
        if (!submit)
        {
            _selectedDocId = 0;
            return;
        }

        await ExpireDocument(_selectedDocId);
    }

    /// <summary>
    /// Ids of 0 or below are ignored. On failure a toast is shown and the list is not reloaded.
    /// </summary>
    private async Task ExpireDocument(int id)
    {
        if (id <= 0)
        {
            return;
        }

        var identity = (await AuthState.GetAuthenticationStateAsync()).User.Identity?.Name;

        var result = await Service.ExpireDocument(Attendee, id, "", identity);

        // The flag is set before the result is checked, so failed attempts still count as changes.
        if (!_changes)
        {
            _changes = true;
        }

        if (!result.IsSuccess)
        {
            Toast.ShowError(result.Message);
            return;
        }

        await LoadData();
    }

    /// <summary>
    /// Follows the same steps as ExpireDocument, only with the assign call and its extra arguments.
    /// </summary>
    private async Task AssignDocument(int id)
    {
        if (id <= 0)
        {
            return;
        }

        var identity = (await AuthState.GetAuthenticationStateAsync()).User.Identity?.Name;

        var result = await Service.AssignDocument(Attendee, id, "", "", identity, 0);

        if (!_changes)
        {
            _changes = true;
        }

        if (!result.IsSuccess)
        {
            Toast.ShowError(result.Message);
            return;
        }

        await LoadData();
    }

    protected void ShowRequestAssign(int documentId)
    {
        _selectedDocId = documentId;
        RequestDialog.Show();
    }

    protected void ShowRequestExpire(int documentId)
    {
        _selectedDocId = documentId;
        RequestDialogExpire.Show();
    }

    /// <summary>
    /// Notifies the parent with _changes and then hides the popup; Close on its own hides without
    /// notifying.
    /// </summary>
    protected async Task ModalClose()
    {
        await OnClose.InvokeAsync(_changes);
        Close();
    }

    public void Close()
    {
        ShowModal = false;
    }

    /// <summary>
    /// The document list is loaded before the popup becomes visible, so the table has rows when it
    /// opens.
    /// </summary>
    public  async Task Show()
    {  
        await LoadData();
        _changes = false;
        ShowModal = true;   
    }

    /// <summary>
    /// Throws when no attendee is set; otherwise it replaces Items and re-renders.
    /// </summary>
    private async Task LoadData()
    {
        if (Attendee == null)
        {
            throw new NullReferenceException(nameof(Attendee));
        }

        Items = await Service.GetNeededAndAssignedDocuments(Attendee, false);

        StateHasChanged();
    }

    /// <summary>
    /// Returns true as soon as one sign or video safety instruction has no person document or one
    /// that is not IsValid. For example, a video instruction with a null PersonDocument gives true.
    /// Items without a Document are skipped. The tablet buttons depend on this result.
    /// </summary>
    protected bool DocumentsNeeded()
    {
        foreach (var item in Items)
        {
            if (item.Document != null)
            {
                if (item.Document.Type == DocumentType.SignSafetyInstructions || item.Document.Type == DocumentType.VideoSafetyInstructions)
                {
                    if (item.PersonDocument is not { IsValid: true })
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void LoadDevices()
    {
        Devices = DeviceService.State.GetSignatureDevices(Attendee.Event.LocationId);
    }

    /// <summary>
    /// Does nothing without an attendee. On success it shows a toast and hides the popup through
    /// Close, so OnClose is not called on this path.
    /// </summary>
    protected void StartDevice(int deviceId)
    {
        if (Attendee is null)
        {
            return;
        }

        var result = DeviceService.State.StartAction(deviceId, Attendee.Id);

        if (result.IsSuccess)
        {
            Toast.ShowSuccess($"Dokument-Signatur für {Attendee.FullName} gestartet");
            Close();
        }
        else
        {
            Toast.ShowError(result.Message);
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "HeaderText", _headerText);
        builder.AddComponentParameter(2, "ShowFooter", true);
        builder.AddComponentParameter(3, "Visible", ShowModal);
        // OnClose fires only on a transition from shown to hidden, so closing through the popup's
        // own controls also reports _changes.
        builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { var wasShown = ShowModal; ShowModal = value; if (wasShown && !value) { await OnClose.InvokeAsync(_changes); } }));
        builder.AddComponentParameter(5, "Content", new RenderFragment(RenderContent));
        builder.AddComponentParameter(54, "FooterContentTemplate", new RenderFragment<IPopupElementInfo>(context => RenderFooter));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "mb-2");
        builder.AddMarkupContent(8, "<h4>Unterschriften-Tablets</h4>");

        // A tablet button is enabled only when that device is Available and at least one safety
        // instruction still needs signing.
        if (GetDeviceList(true) != null)
        {
            foreach (var item in GetDeviceList())
            {
                builder.OpenComponent<DxButton>(9);
                builder.AddComponentParameter(10, "CssClass", "mr-2 mb-2");
                builder.AddComponentParameter(11, "Text", item.Name);
                // The foreach variable is new for each iteration, so each button starts its own
                // device.
                builder.AddComponentParameter(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => StartDevice(item.Id)));
                builder.AddComponentParameter(13, "Enabled", item.DeviceStatus == DeviceStatus.Available && DocumentsNeeded());
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        ");
        builder.AddMarkupContent(15, "<h4>Dokumente</h4>\r\n        ");
        builder.OpenElement(16, "table");
        builder.AddAttribute(17, "class", "table table-striped");
        builder.AddMarkupContent(18, "<thead><tr><th>Dokument</th>\r\n                    <th></th>\r\n                    <th>Ablauf</th>\r\n                    <th>Aktion</th></tr></thead>\r\n            ");
        builder.OpenElement(19, "tbody");

        foreach (var it in Items)
        {
            builder.OpenElement(20, "tr");
            builder.OpenElement(21, "td");
            builder.AddContent(22, it.Document?.Name);
            builder.CloseElement();

            // Whole days from today until ValidUntil, or 0 without a person document. For example,
            // ValidUntil three days ahead gives 3, and with WarningTime 7 the date below gets
            // text-warning; yesterday gives -1 and text-danger.
            var daysLeft = it.PersonDocument?.ValidUntil.Subtract(DateTime.Today).Days ?? 0;
            var warningDays = it.Document?.WarningTime ?? 0;

            builder.OpenElement(23, "td");
            // The PDF link appears only when a file name is set and the file exists under
            // DocumentsDir/Signed; the href uses the same relative path under DocumentsRoute.
            if (!string.IsNullOrWhiteSpace(it.PersonDocument?.FileName))
            {
                var link = Path.Combine(DocumentService.DocumentsRoute, "Signed", it.PersonDocument?.FileName);

                if (File.Exists(Path.Combine(DocumentService.DocumentsDir, "Signed", it.PersonDocument?.FileName)))
                {
                    builder.OpenElement(24, "a");
                    builder.AddAttribute(25, "href", link);
                    builder.AddAttribute(26, "target", "_blank");
                    builder.AddMarkupContent(27, "<span class=\"fas fa-file-pdf\"></span>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(28, "\r\n                        ");
            builder.OpenElement(29, "td");
            builder.AddAttribute(30, "class", daysLeft <= 0 ? "text-danger" : daysLeft <= warningDays ? "text-warning" : "");
            builder.AddContent(31, it.PersonDocument?.ValidUntil.ToString("dd.MM.yy"));
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n                        ");
            builder.OpenElement(33, "td");
            // A person document that is still valid after today gets the expire button; a missing
            // or expired one gets the assign button. Both pass the document id, or 0 when Document
            // is null, which the later step ignores.
            if (it.PersonDocument != null && daysLeft > 0)
            {
                builder.OpenComponent<DxButton>(34);
                builder.AddComponentParameter(35, "Text", "vorzeitig entziehen");
                builder.AddComponentParameter(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowRequestExpire(it.Document?.Id ?? 0)));
                builder.CloseComponent();
            }
            else if (it.PersonDocument == null || daysLeft <= 0)
            {
                builder.OpenComponent<DxButton>(37);
                builder.AddComponentParameter(38, "Text", "Manuell zuweisen");
                builder.AddComponentParameter(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowRequestAssign(it.Document?.Id ?? 0)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // These close the tbody and the table.
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(40, "\r\n\r\n        ");
        // These are the two confirmation dialogs; their references are captured so that
        // ShowRequestAssign and ShowRequestExpire can open them.
        builder.OpenComponent<RequestDialog>(41);
        builder.AddComponentParameter(42, "Title", "Frage");
        builder.AddComponentParameter(43, "OnClose", EventCallback.Factory.Create<bool>(this, RequestAssignSubmit));
        builder.AddComponentParameter(44, "ChildContent", new RenderFragment(dialogBuilder =>
            dialogBuilder.AddMarkupContent(45, "<p>Möchten Sie das Dokument manuell zuweisen?</p>")));
        builder.AddComponentReferenceCapture(46, value => RequestDialog = (RequestDialog)value);
        builder.CloseComponent();

        builder.AddMarkupContent(47, "\r\n        ");
        builder.OpenComponent<RequestDialog>(48);
        builder.AddComponentParameter(49, "Title", "Frage");
        builder.AddComponentParameter(50, "OnClose", EventCallback.Factory.Create<bool>(this, RequestExpireSubmit));
        builder.AddComponentParameter(51, "ChildContent", new RenderFragment(dialogBuilder =>
            dialogBuilder.AddMarkupContent(52, "<p>Möchten Sie das Dokument vorzeitig ablaufend stellen?<br>\r\n               (Dann kann dass Dokument neu zugewiesen werden.)</p>")));
        builder.AddComponentReferenceCapture(53, value => RequestDialogExpire = (RequestDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The close button goes through ModalClose, so the parent receives _changes.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxButton>(55);
        builder.AddComponentParameter(56, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ModalClose));
        builder.AddComponentParameter(58, "Text", "Schließen");
        builder.CloseComponent();
    }
}
