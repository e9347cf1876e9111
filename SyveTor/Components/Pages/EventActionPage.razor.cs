/*
 * Shows one event, selected by the numeric route Id, and a grid of its attendees, with toolbar
 * actions for check-in/out bookings, badges, document assignment and invitation mails.
 * OnInitialized opens a page-lifetime DbContext and builds a no-tracking attendee query for the
 * grid. OnInitializedAsync loads the event DTO, and the render tree is written out by hand against
 * it. Grid selection is stored in SelectedItems, and every action reads from it. Most actions
 * first check each person's block state and stop at the first blocked person. Confirmation dialogs
 * are captured by reference and shown, their OnClose callbacks do the work, and GridReloadData
 * rebuilds the query and refreshes the grid afterwards.
 */
using DevExpress.Blazor;
using DevExpress.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using SyveTor.Components.Shared;
using SyveTor.Shared.Results;

using System.Threading.Tasks;

namespace SyveTor.Components.Pages;

/// <summary>
/// Only users in the Admin or Superuser role reach this page, and the int constraint means a
/// non-numeric Id segment does not match this route at all.
/// </summary>
[Authorize(Roles = "Admin,Superuser")]
[Route("/action/event/{Id:int}")]
public class EventActionPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Route value that filters the attendee query and selects the event DTO, and is passed on to
    /// EventStatusForm.
    /// </summary>
    [Parameter]
    public int Id { get; set; }

    [Inject]
    private JobService JobService { get; set; } = default!;

    [Inject]
    private ToastService Toast { get; set; } = default!;

    [Inject]
    private BookingService BookingService { get; set; } = default!;

    [Inject]
    private BadgeService BadgeService { get; set; } = default!;

    [Inject]
    private PersonControlService ControlService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private PresenceStateProvider PresenceStateProvider { get; set; } = default!;


    [Inject]
    private InvitationService InvitationService { get; set; } = default!;

    /// <summary>
    /// The factory serves three uses: the long-lived grid context, the short-lived context in
    /// CheckInRequest, and the two repositories, which receive the factory itself.
    /// </summary>
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = default!;

    /// <summary>
    /// Read once in OnInitializedAsync to cache _authState, whose user is handed to badge printing.
    /// </summary>
    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

    [Inject]
    private BlockService BlockService { get; set; } = default!;

    [Inject]
    private PersonDocumentService DocumentService { get; set; } = default!;

    /// <summary>
    /// Same provider type as AuthenticationStateProvider, but queried afresh by the
    /// document-assignment methods to get the current user name.
    /// </summary>
    [Inject]
    private AuthenticationStateProvider AuthState { get; set; } = default!;

    /// <summary>
    /// Null both before loading and when no event was found, and Loaded tells these two cases apart
    /// when rendering.
    /// </summary>
    private EventListDto? Entity { get; set; }
    private bool Loaded { get; set; }

    /// <summary>
    /// Written only by the grid's SelectedDataItemsChanged callback, so it is null until the first
    /// selection change. Its items are Attendee rows because the grid is bound to an Attendee data
    /// source.
    /// </summary>
    private IReadOnlyList<object>? SelectedItems
    {
        get; set;
    }


    /// <summary>
    /// A lazy cast, so each enumeration walks the current selection again. It is null when
    /// SelectedItems is null.
    /// </summary>
    private IEnumerable<Attendee>? SelectedAttendees => SelectedItems?.Cast<Attendee>();


    /// <summary>
    /// The first row of the grid's selection list. Single-attendee dialogs and their success
    /// messages use it.
    /// </summary>
    private Attendee? FirstSelectedAttendee
    {
        get
        {
            return SelectedItems?.FirstOrDefault() as Attendee;
        }
    }


    /// <summary>
    /// Falls back to 0 when nothing has been selected yet. It drives the toolbar Enabled states and
    /// the plural button labels.
    /// </summary>
    private int SelectedItemsCount => SelectedItems?.Count ?? 0;

  

    /// <summary>
    /// Wraps the IQueryable so the grid runs its paging and sorting against the query instead of
    /// receiving a loaded list.
    /// </summary>
    private GridDevExtremeDataSource<Attendee>? GridDataSource { get; set; }


    /// <summary>
    /// Lives as long as the page: created in OnInitialized and disposed in Dispose. The grid's
    /// query runs against this context.
    /// </summary>
    private ApplicationDbContext? _dbContext;

    /// <summary>
    /// Set by the reference capture in BuildAttendeeSection. It stays null until the grid has
    /// rendered, which happens only after Entity is loaded.
    /// </summary>
    private DxGrid? _grid;

    /// <summary>
    /// Both request dialogs are captured in BuildDialogs. The check-in dialog confirms bookings,
    /// and the other confirms document assignment for several attendees.
    /// </summary>
    private global::SyveTor.Components.RequestDialog? _checkInDialog;
    private global::SyveTor.Components.RequestDialog? _multiSBDialog;
    /// <summary>
    /// Captured only while a first selected attendee exists, because BuildDialogs renders these two
    /// dialogs only in that case.
    /// </summary>
    private AssignBadgeDialog? _assignBadgeDialog;
    private AssignPersonDocumentDialog? _assignPersonDocumentDialog;
    /// <summary>
    /// Created in OnInitializedAsync from the context factory.
    /// </summary>
    private EventRepository? _eventRepository;
    private AttendeeRepository? _attendeeRepository;

    /// <summary>
    /// Cached once at initialization. Its User goes with print jobs in CreateBadge.
    /// </summary>
    private AuthenticationState? _authState;


    /// <summary>
    /// Runs before OnInitializedAsync, so the grid data source exists before the first render. The
    /// context must be created first because CreateDataSource reads it.
    /// </summary>
    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }


    private void CreateDataSource()
    {
        // Loads this event's attendees with Event, Badge, Person and the person's Company.
        // CreateBadge reads Event.LocationId, and SendInvitations and CustomizeElement read
        // Person. AsNoTracking makes the rows detached snapshots, so edits to them are not saved
        // through this context.
        IQueryable<Attendee> query = _dbContext.Attendees
                        .Include(a => a.Event)
                        .Include(a => a.Badge)
                        .Include(a => a.Person)
                        .ThenInclude(a => a.Company)
                        .Where(p => p.EventId == Id)
                        .AsNoTracking();

        GridDataSource = new GridDevExtremeDataSource<Attendee>(query);

    }

    /// <summary>
    /// Builds a fresh query and data source, then asks the captured grid to reload. The new data
    /// source reaches the grid as its Data parameter on the next render.
    /// </summary>
    private void GridReloadData()
    {
        CreateDataSource();
        _grid.Reload();
    }

    /// <summary>
    /// Loaded is set after the lookup whatever its result. A null Entity then renders the not-found
    /// alert instead of the loading indicator.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

        _eventRepository = new(ContextFactory);
        _attendeeRepository = new(ContextFactory);

        // A null result leads to the not-found alert in BuildRenderTree.
        Entity = await _eventRepository.GetListDto(
            Id);
        Loaded = true;

        await base.OnInitializedAsync();

    }

    /// <summary>
    /// Does nothing when the event is not loaded. Otherwise it navigates to the edit route of the
    /// loaded event.
    /// </summary>
    private void EditEvent()
    {
        if (Entity is null)
        {
            return;
        }

        NavigationManager.NavigateTo($"/edit/event/{Entity.Id}");
    }

    /// <summary>
    /// Checks every selected attendee before the confirmation dialog opens. The first failure
    /// (blocked person on check-in, or a refused booking) shows an error and returns without a
    /// dialog. The booking itself happens only after confirmation, in OnCloseCheckInRequest.
    /// </summary>
    private async Task CheckInRequest()
    {
        if (SelectedItemsCount < 1)
        {
            return;
        }

        // A short-lived context separate from the grid's, disposed in the finally block even when
        // a check returns early or throws.
        ApplicationDbContext context = await ContextFactory.CreateDbContextAsync();

        try
        {
            foreach (Attendee att in SelectedAttendees!)
            {
                // Reads the stored status instead of the grid row's snapshot. First throws if the
                // attendee row no longer exists.
                AttendanceState status = context.Attendees.Where(p => p.Id == att.Id).Select(p => p.Status).First();
                // Present gives Out, and any other status gives In. For example, an attendee
                // currently Present is checked as a check-out.
                Direction direction = status == AttendanceState.Present ? Direction.Out : Direction.In;

                // Throws InvalidOperationException when the attendee has no PersonId, which ends
                // the request without a dialog.
                PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(att);
                // A block stops only check-ins. Checking out a blocked person continues to the
                // booking check.
                if (personDeletedOrBlocked && direction == Direction.In)
                {
                    if (personDeletedOrBlocked.PersonIsBlocked)
                    {
                        Toast.ShowError("Die Person '" + att.LastName + "' ist gesperrt!");
                        return;
                    }

                    if (personDeletedOrBlocked.CompanyIsBlocked)
                    {
                        Toast.ShowError("Die Person '" + att.LastName + "' ist gesperrt, da die dazu gehörige Firma gesperrt ist.");
                    }
                    return;
                }

                // The booking check runs against the event's location in the direction derived
                // above.
                ResultCollection result = await BookingService.AttendeeCanBeBookedAsync(att.Id, Entity.LocationId, direction);

                if (!result.IsSuccess)
                {
                    Toast.ShowError(result.Messages);
                    return;
                }
            }
            // Reached only when every selected attendee passed. The dialog's text comes from
            // GetBookingConfirmationText.
            _checkInDialog.Show();

        }
        finally
        {
            if (context != null)
            {
                await context.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// A false submit means the dialog was cancelled. The selection is copied into a list before
    /// booking starts.
    /// </summary>
    private async Task OnCloseCheckInRequest(bool submit)
    {
        if (!submit)
        {
            return;
        }

        await CheckIn([.. SelectedAttendees]);
    }

    /// <summary>
    /// Books each attendee on its own. A failure is reported for that attendee and the loop
    /// continues. The grid reloads once at the end. Only the attendee id and event location are
    /// passed here, not the direction computed during the request.
    /// </summary>
    private async Task CheckIn(List<Attendee> attendees)
    {
        if (!attendees.Any())
        {
            Toast.ShowError("Es ist kein Eintrag ausgewählt.");
            return;
        }

        foreach (Attendee at in attendees)
        {
            ResultCollection result = await BookingService.CreateAttendeeBookingAsync(at.Id, Entity.LocationId);

            if (result.IsSuccess)
            {
                Toast.ShowSuccess($"Buchung für {at.FirstName} {at.LastName} erfolgt.");
                continue;
            }

            Toast.ShowError(result.Messages);
        }

        GridReloadData();
    }

    /// <summary>
    /// The dialog performs the assignment itself. The page only reports success for the first
    /// selected attendee and reloads the grid.
    /// </summary>
    private void OnCloseAssignBadgeRequest(bool submit)
    {
        if (!submit)
        {
            return;
        }

        Toast.ShowSuccess($"Ausweis für {FirstSelectedAttendee.FirstName} {FirstSelectedAttendee.LastName} zugewiesen.");
        GridReloadData();
    }

    /// <summary>
    /// Acts only on the first selected attendee. The toolbar enables this item only when exactly
    /// one row is selected.
    /// </summary>
    private async Task ShowAssignBadgeRequest()
    {
        if (FirstSelectedAttendee is null)
        {
            return;
        }

        PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(FirstSelectedAttendee);
        if (personDeletedOrBlocked)
        {
            if (personDeletedOrBlocked.PersonIsBlocked)
            {
                Toast.ShowError("Die Person ist gesperrt!");
            }
            else if (personDeletedOrBlocked.CompanyIsBlocked)
            {
                Toast.ShowError("Die Person ist gesperrt, da die dazugheörige Firma gesperrt ist.");
            }

            return;
        }

        // FirstSelectedAttendee was checked non-null above, and BuildDialogs renders this dialog
        // whenever it is non-null.
        _assignBadgeDialog!.Show();
    }




    /// <summary>
    /// When print is true, each badge that exists is also sent to printing. A blocked person ends
    /// the whole loop with an error: attendees before it are already processed, and the return
    /// skips the grid reload.
    /// </summary>
    private async Task CreateBadge(bool print)
    {
        if (SelectedAttendees == null)
        {
            return;
        }

        foreach (Attendee attendee in SelectedAttendees)
        {
            PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(attendee);
            if (personDeletedOrBlocked)
            {
                if (personDeletedOrBlocked.PersonIsBlocked)
                {
                    Toast.ShowError("Die Person ist gesperrt!");
                    return;
                }

                if (personDeletedOrBlocked.CompanyIsBlocked)
                {
                    Toast.ShowError("Die Person ist gesperrt, da die dazugheörige Firma gesperrt ist.");
                }
                return;
            }

            // A badge id of 0 or less skips printing without any message.
            int badgeId = await BadgeService!.EnsureBadgeExists(attendee);
            if (badgeId > 0)
            {
                if (print)
                {
                    // The location comes from the Event navigation loaded by the grid query's
                    // Include, and the user from the auth state cached at initialization.
                    await BadgeService.PrintBadgeAsync(badgeId, attendee.Event!.LocationId, _authState?.User);
                    Toast.ShowSuccess($"Druckauftrag für {attendee.FirstName} {attendee.LastName} erstellt.");
                }
            }
        }

        GridReloadData();
    }



    /// <summary>
    /// Runs after the multi-attendee confirmation. For each attendee it fetches needed and assigned
    /// documents, skips those still valid, and assigns the rest in the current user's name.
    /// </summary>
    private async Task OnCloseMultiSBRequest(bool submit)
    {
        if (!submit)
        {
            return;
        }

        List<Attendee> attendees = SelectedAttendees.ToList();

        if (!attendees.Any())
        {
            return;
        }

        // The user name may be null when the identity has no name, and it is passed on as is.
        string? username = (await AuthState.GetAuthenticationStateAsync()).User.Identity?.Name;
        StateHasChanged();

        foreach (Attendee attendee in attendees)
        {
            // A blocked person stops processing for all following attendees, while assignments
            // already made for earlier ones stay.
            PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(attendee);
            if (personDeletedOrBlocked)
            {
                if (personDeletedOrBlocked.PersonIsBlocked)
                {
                    Toast.ShowError("Die Person " + attendee.FullName + " ist gesperrt!");
                    return;
                }

                if (personDeletedOrBlocked.CompanyIsBlocked)
                {
                    Toast.ShowError("Die Person " + attendee.FullName + " ist gesperrt, da die dazugehörige Firma gesperrt ist.");
                }
                return;

            }

            IList<AssignPersonDocumentDto> documentsToAssign = await DocumentService.GetNeededAndAssignedDocuments(attendee);

            foreach (AssignPersonDocumentDto t in documentsToAssign)
            {
                PersonDocument? personDocument = t.PersonDocument;
                // The number of whole days from today until ValidUntil, or 0 when no document is
                // held. For example, ValidUntil five days ahead gives 5 and is skipped, while
                // ValidUntil today or in the past gives 0 or less and is assigned again. Days
                // truncates, so a time part under a full day does not count.
                int daysLeft = personDocument == null ? 0
                    : personDocument.ValidUntil.Subtract(DateTime.Today).Days;

                if (t.PersonDocument is not null &&
                    daysLeft > 0)
                {
                    continue;
                }

                // A missing Document gives id 0. The two string arguments are passed empty.
                Result result = await DocumentService.AssignDocument(attendee, t.Document?.Id ?? 0, "", "", username);

                // The first failed assignment ends the whole method, so later documents and
                // attendees are not processed.
                if (!result.IsSuccess)
                {
                    Toast.ShowError(result.Message);
                    return;
                }

                // Shown once per assigned document, so an attendee with three documents to assign
                // produces three toasts.
                Toast.ShowSuccess($"Dokumente für {attendee.FirstName} {attendee.LastName} zugewiesen.");
            }
        }
    }

    /// <summary>
    /// Besides returning the check result, it stores the result in PresenceStateProvider under the
    /// attendee id, so calling it has a side effect on shared state.
    /// </summary>
    private async Task<DocumentNeededStatusResult> NeedDocuments(Attendee attendee)
    {
        DocumentNeededStatusResult result = await ControlService.CheckDocuments(attendee);
        PresenceStateProvider.SetEntryDocumentStatus(attendee.Id, result);
        return result;
    }

    /// <summary>
    /// Checks every selected attendee for blocks before anything opens. With one attendee it opens
    /// the single-attendee dialog only when documents are not valid. With several it opens the
    /// confirmation dialog, whose OnClose is OnCloseMultiSBRequest.
    /// </summary>
    private async Task ShowAssignPersonDocumentRequest()
    {
        List<Attendee> attendees = SelectedAttendees.ToList();

        if (!attendees.Any())
        {
            return;
        }

        // The user name fetched here is not used later in this method.
        string? username = (await AuthState.GetAuthenticationStateAsync()).User.Identity?.Name;
        StateHasChanged();

        foreach (Attendee attendee in attendees)
        {
            PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(attendee);

            if (personDeletedOrBlocked)
            {
                if (personDeletedOrBlocked.PersonIsBlocked)
                {
                    Toast.ShowError("Die Person " + attendee.FullName + " ist gesperrt!");
                    return;
                }

                if (personDeletedOrBlocked.CompanyIsBlocked)
                {
                    Toast.ShowError("Die Person " + attendee.FullName + " ist gesperrt, da die dazugehörige Firma gesperrt ist.");
                }
                return;
            }
        }


        // With one attendee whose documents are Valid, nothing opens and no message is shown.
        if (attendees.Count() == 1)
        {
            DocumentNeededStatusResult status = await NeedDocuments(attendees.First());
            if (status.Status != DocumentNeededStatus.Valid)
            {
                await _assignPersonDocumentDialog!.Show();
            }
        }
        else if (attendees.Count() > 1)
        {
            _multiSBDialog!.Show();
        }


    }


    /// <summary>
    /// The dialog assigns the documents itself. This callback only reports success for the first
    /// selected attendee and reloads the grid.
    /// </summary>
    private void OnCloseAssignPersonDocumentRequest(bool submit)
    {
        if (!submit)
        {
            return;
        }

        Toast.ShowSuccess($"Dokumente für {FirstSelectedAttendee.FirstName} {FirstSelectedAttendee.LastName} zugewiesen.");
        GridReloadData();
    }

    /// <summary>
    /// Sends one invitation per selected attendee that has a Person, and attendees without one are
    /// skipped silently. lastException holds the most recent failure across the loop. An
    /// SmtpException ends the loop, other exceptions are shown and the loop goes on, and the
    /// success toast appears only when nothing failed.
    /// </summary>
    private async Task SendInvitations()
    {
        Exception? lastException = null;
        foreach (Attendee attendee in SelectedAttendees)
        {
            if (attendee.Person is not null)
            {
                PersonBlockStatus personDeletedOrBlocked = await IsPersonDeletedOrBlocked(attendee);
                if (personDeletedOrBlocked)
                {
                    if (personDeletedOrBlocked.PersonIsBlocked)
                    {
                        Toast.ShowError("Die Person ist gesperrt!");
                        return;
                    }

                    if (personDeletedOrBlocked.CompanyIsBlocked)
                    {
                        Toast.ShowError("Die Person ist gesperrt, da die dazugheörige Firma gesperrt ist.");
                    }

                    return;
                }

                try
                {
                    // Event fields from the loaded DTO are copied into the invitation, including
                    // the calendar identifier and sequence, and the contact is wrapped in a new
                    // DTO.
                    await InvitationService.SendAttendeeInvitationAsync(
                        new InviteDto
                        {
                            PersonId = attendee.Person.Id,
                            Person = new PersonListDto(attendee.Person),
                            EventId = Entity.Id,
                            Comment = Entity.Comment,
                            ExtUid = Entity.ExtUid,
                            Sequence = Entity.IcsSequence,
                            Description = Entity.Description,
                            StartDate = Entity.StartDate,
                            EndDate = Entity.EndDate,
                            Status = Entity.Status,
                            ContactPersonId = Entity.ContactPersonId,
                            Contact = new(Entity.ContactPerson)
                        });
                    // The row is an untracked snapshot, so this only changes the in-memory object.
                    // The repository call below persists the date, and the grid reload at the end
                    // reads it back.
                    attendee.InvitationDate = DateTime.Now;

                    await _attendeeRepository!.SetInviteDateAsync(attendee.Id, DateTime.Now);
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }

                if (lastException is not null)
                {
                    if (lastException is System.Net.Mail.SmtpException mailException)
                    {
                        Toast.ShowError(mailException.Message);
                        break;
                    }

                    Toast.ShowError(lastException.Message);
                }
            }
        }

        if (lastException is null)
        {
            Toast.ShowSuccess($"Die Einladungen wurden versendet.");
        }

        GridReloadData();
    }

    /// <summary>
    /// Throws when the attendee has no PersonId, which aborts whichever action called it. Callers
    /// use the result directly as a condition, and then read PersonIsBlocked and CompanyIsBlocked
    /// to choose the message.
    /// </summary>
    private async Task<PersonBlockStatus> IsPersonDeletedOrBlocked(Attendee attendee)
    {
        if (!attendee.PersonId.HasValue)
        {
            throw new InvalidOperationException("The PersonId cannot be null.");
        }

        return await BlockService.GetPersonBlockState(attendee.PersonId.Value);

    }


    /// <summary>
    /// Evaluated when the booking dialog's content renders. One selection gives a question naming
    /// that person. Three selections give a question about 3 people. Any other count leaves the
    /// text empty.
    /// </summary>
    private string GetBookingConfirmationText()
    {
        string res = "";

        if (SelectedAttendees.Count() == 1)
        {
            {
                res = "Wollen Sie " + FirstSelectedAttendee.FullName + " jetzt buchen?";
            }
        }
        else if (SelectedAttendees.Count() > 1)
        {
            res = $"Wollen Sie {SelectedAttendees.Count()} Personen jetzt buchen?";
        }

        return res;
    }

    /// <summary>
    /// Gives text only for more than one selected attendee, since the multi-assignment dialog is
    /// opened only in that case.
    /// </summary>
    private string GetSelectedForMultiSB()
    {
        string res = "";

        if (SelectedAttendees.Count() > 1)
        {
            res = $"Wollen Sie diesen {SelectedAttendees.Count()} Personen alle benötigten Sicherheitsbelehrungen zuweisen?";
        }

        return res;
    }

    /// <summary>
    /// Releases the page-lifetime context behind the grid query. The short-lived contexts are
    /// disposed where they are created.
    /// </summary>
    public void Dispose()
    {
        _dbContext?.Dispose();
    }

    /// <summary>
    /// Styles only data rows. A row whose person is marked deleted is struck through, and other
    /// rows keep the default style.
    /// </summary>
    private void CustomizeElement(GridCustomizeElementEventArgs args)
    {
        if (args.ElementType != GridElementType.DataRow)
        {
            return;
        }

        // The grid is asked for the item at the row's visible index, and anything that is not an
        // Attendee is left unstyled.
        if (_grid.GetDataItem(args.VisibleIndex) is not Attendee attendee)
        {
            return;
        }

        if (attendee.Person?.IsDeleted ?? false)
        {
            args.Style = "text-decoration: line-through";
            return;
        }
    }

    /// <summary>
    /// Revokes each selected attendee's badge. A failure shows an error and the loop continues. The
    /// selection is then cleared before the reload, so the toolbar no longer acts on the old rows.
    /// </summary>
    private async Task RevokeBadge(ToolbarItemClickEventArgs obj)
    {
        List<Attendee> attendees = SelectedAttendees.ToList();

        foreach (Attendee att in attendees)
        {
            Result res = await BadgeService!.RevokeBadgeByAttendeeId(att.Id, true);
            if (!res.IsSuccess)
            {
                Toast.ShowError(res.Message);
                continue;
            }
        }

        await _grid.DeselectAllAsync();
        GridReloadData();
    }

    /// <summary>
    /// Called by EventStatusForm. An unchanged status is ignored. Otherwise the local DTO is
    /// updated and a re-render is queued through InvokeAsync, which runs it on the component's
    /// dispatcher.
    /// </summary>
    private void OnEventStatusChanged(EventStatus status)
    {
        if (status == Entity.Status)
        {
            return;
        }

        Entity.Status = status;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Renders three states: loaded event, not found after loading, and still loading. Each Build
    /// method keeps its own block of sequence numbers (0–9 here, 10–69 details, 100–138 attendees,
    /// 300–313 dialogs) so positions stay distinct for diffing within the same builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", "Termin Aktionen");
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-12");

        if (Entity is not null)
        {
            BuildEventDetails(builder);
            BuildAttendeeSection(builder);
            BuildDialogs(builder);
        }
        else if (Loaded)
        {
            builder.OpenComponent<Alert>(6);
            builder.AddComponentParameter(7, "Level", Alert.AlertLevel.Danger);
            // The child content is a separate RenderFragment with its own builder, so its sequence
            // numbers start again at 0.
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, "Der Termin mit der ID: ");
                content.OpenElement(1, "b");
                content.AddContent(2, Id);
                content.CloseElement();
                content.AddContent(3, " konnte nicht gefunden werden!");
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Loading>(9);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the event details card and the status card. It is called only when Entity is set,
    /// which the null-forgiving operator relies on.
    /// </summary>
    private void BuildEventDetails(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card");
        builder.AddMarkupContent(12, "<div class=\"card-header\">Termindetails</div>");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-body");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-sm-4");
        builder.AddMarkupContent(19, "<label><h4>Beschreibung</h4></label>");
        builder.OpenElement(20, "p");
        builder.AddContent(21, Entity!.Description);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "col-sm-4");
        builder.AddMarkupContent(24, "<label><h4>Zeitraum</h4></label>");
        builder.OpenElement(25, "p");
        builder.OpenElement(26, "strong");
        builder.AddContent(27, Entity.StartDate.ToString("ddd, dd.MM.yy HH:mm"));
        builder.CloseElement();
        builder.AddContent(28, " bis ");
        builder.OpenElement(29, "strong");
        builder.AddContent(30, Entity.EndDate.ToString("ddd, dd.MM.yy HH:mm"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col-sm-4");
        builder.AddMarkupContent(33, "<label><h4>Standort</h4></label>");
        builder.OpenElement(34, "p");
        builder.AddContent(35, Entity.LocationName);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "row");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "col-sm-4");
        builder.AddMarkupContent(40, "<label><h4>Ansprechpartner</h4></label>");
        builder.OpenElement(41, "p");
        builder.AddContent(42, Entity.ContactPerson?.FullName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "col-sm-4");
        builder.AddMarkupContent(45, "<label><h4>Kommentar</h4></label>");
        builder.OpenElement(46, "p");
        builder.AddContent(47, Entity.Comment);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "col-sm-4");
        builder.AddMarkupContent(50, "<label><h4>Besuchertyp</h4></label>");
        builder.OpenElement(51, "p");
        builder.AddContent(52, Entity.AttendeeTypeName);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The lifted comparison is false when Entity is null, so the free-field block renders only
        // when at least one field exists.
        if (Entity?.FreeFields.Count > 0)
        {
            builder.AddMarkupContent(53, "<h4>Freifelder</h4>");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "row");
            foreach (KeyValuePair<string, string> field in Entity.FreeFields)
            {
                // The sequence numbers repeat on every loop pass, which is the usual Blazor
                // pattern for repeated content from one code location.
                builder.OpenElement(56, "dl");
                builder.AddAttribute(57, "class", "col-sm-3");
                builder.OpenElement(58, "dt");
                builder.AddContent(59, field.Key);
                builder.CloseElement();
                builder.OpenElement(60, "dd");
                builder.AddContent(61, field.Value ?? "");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "card mt-3");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "card-body");
        builder.AddMarkupContent(66, "<h5>Terminstatus</h5>");
        // The status form gets the event Id and reports a changed status back through
        // OnEventStatusChanged.
        builder.OpenComponent<EventStatusForm>(67);
        builder.AddComponentParameter(68, "Id", Id);
        builder.AddComponentParameter(69, "StatusChanged", EventCallback.Factory.Create<EventStatus>(this, OnEventStatusChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the toolbar, the attendee grid and the navigation buttons.
    /// </summary>
    private void BuildAttendeeSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "mt-3 mb-3");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenComponent<DxToolbar>(104);
        builder.AddComponentParameter(105, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddComponentParameter(106, "Items", (RenderFragment)BuildToolbarItems);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxGrid>(107);
        builder.AddComponentParameter(108, "id", "attendee-grid");
        builder.AddComponentParameter(109, "Data", GridDataSource);
        builder.AddComponentParameter(110, "AllowSort", true);
        builder.AddComponentParameter(111, "KeyFieldName", "Id");
        // Multiple selection with two-way binding. SelectedDataItems feeds the current selection
        // in, and the callback below stores changes.
        builder.AddComponentParameter(112, "SelectionMode", GridSelectionMode.Multiple);
        builder.AddComponentParameter(113, "CustomizeElement", new Action<GridCustomizeElementEventArgs>(CustomizeElement));
        builder.AddComponentParameter(114, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
        builder.AddComponentParameter(115, "PageSizeSelectorVisible", true);
        builder.AddComponentParameter(116, "PageSizeSelectorAllRowsItemVisible", false);
        builder.AddComponentParameter(117, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
        builder.AddComponentParameter(118, "PageSize", 20);
        builder.AddComponentParameter(119, "SelectedDataItems", SelectedItems);
        // The EventCallback is bound to this page, so each selection change re-renders it and
        // recomputes the toolbar Enabled states and labels.
        builder.AddComponentParameter(120, "SelectedDataItemsChanged",
            EventCallback.Factory.Create<IReadOnlyList<object>>(this, items => SelectedItems = items));
        builder.AddComponentParameter(121, "Columns", (RenderFragment)BuildGridColumns);
        // The reference is assigned after rendering, which is why _grid is null before the first
        // render with a loaded event.
        builder.AddComponentReferenceCapture(122, grid => _grid = (DxGrid)grid);
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "row mt-2");
        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "col");

        builder.OpenComponent<DxButton>(127);
        builder.AddComponentParameter(128, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(129, "IconCssClass", "fas fa-edit button-icon me-2");
        builder.AddComponentParameter(130, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, EditEvent));
        builder.AddComponentParameter(131, "Text", "Bearbeiten");
        builder.AddComponentParameter(132, "Enabled", Entity is not null);
        builder.CloseComponent();

        builder.OpenComponent<DxButton>(133);
        builder.AddComponentParameter(134, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(135, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/events")));
        builder.AddComponentParameter(136, "IconCssClass", "fas fa-chevron-left btn-icon");
        builder.AddComponentParameter(137, "Text", "Termine");
        builder.AddComponentParameter(138, "CssClass", "me-1");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Entity is non-null here because this fragment is rendered only within the loaded-event
    /// branch. Every action item also requires IsEditable, and the refresh item has no Enabled
    /// condition.
    /// </summary>
    private void BuildToolbarItems(RenderTreeBuilder toolbar)
    {
        toolbar.OpenComponent<DxToolbarItem>(0);
        toolbar.AddComponentParameter(1, "IconCssClass", "fas fa-id-card");
        toolbar.AddComponentParameter(2, "Tooltip", "Ausweis");
        toolbar.AddComponentParameter(3, "RenderStyle", ButtonRenderStyle.Secondary);
        toolbar.AddComponentParameter(4, "Enabled", Entity!.IsEditable);
        toolbar.AddComponentParameter(5, "Items", (RenderFragment)BuildBadgeItems);
        toolbar.CloseComponent();

        toolbar.OpenComponent<DxToolbarItem>(6);
        toolbar.AddComponentParameter(7, "IconCssClass", "fas fa-mail-bulk");
        toolbar.AddComponentParameter(8, "Tooltip", "Mail");
        toolbar.AddComponentParameter(9, "RenderStyle", ButtonRenderStyle.Secondary);
        toolbar.AddComponentParameter(10, "Enabled", Entity.IsEditable);
        toolbar.AddComponentParameter(11, "Items", (RenderFragment)BuildMailItems);
        toolbar.CloseComponent();

        toolbar.OpenComponent<DxToolbarItem>(12);
        toolbar.AddComponentParameter(13, "Text", "Sicherheitsbelehrung");
        toolbar.AddComponentParameter(14, "Tooltip", "Sicherheitsbelehrung");
        toolbar.AddComponentParameter(15, "BeginGroup", true);
        toolbar.AddComponentParameter(16, "RenderStyle", ButtonRenderStyle.Secondary);
        toolbar.AddComponentParameter(17, "RenderStyleMode", ToolbarItemRenderStyleMode.Outline);
        toolbar.AddComponentParameter(18, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ShowAssignPersonDocumentRequest));
        toolbar.AddComponentParameter(19, "IconCssClass", "fas fa-shield-alt");
        toolbar.AddComponentParameter(20, "Enabled", SelectedItemsCount > 0 && Entity.IsEditable);
        toolbar.CloseComponent();

        toolbar.OpenComponent<DxToolbarItem>(21);
        toolbar.AddComponentParameter(22, "Text", "Check-In/Out");
        toolbar.AddComponentParameter(23, "Tooltip", "Check-In/Out");
        toolbar.AddComponentParameter(24, "BeginGroup", true);
        toolbar.AddComponentParameter(25, "RenderStyle", ButtonRenderStyle.Secondary);
        toolbar.AddComponentParameter(26, "RenderStyleMode", ToolbarItemRenderStyleMode.Outline);
        toolbar.AddComponentParameter(27, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CheckInRequest));
        toolbar.AddComponentParameter(28, "IconCssClass", "fas fa-user-check");
        toolbar.AddComponentParameter(29, "Enabled", SelectedItemsCount > 0 && Entity.IsEditable);
        toolbar.CloseComponent();

        toolbar.OpenComponent<DxToolbarItem>(30);
        toolbar.AddComponentParameter(31, "Text", "");
        toolbar.AddComponentParameter(32, "Tooltip", "Aktualisieren");
        toolbar.AddComponentParameter(33, "BeginGroup", true);
        toolbar.AddComponentParameter(34, "RenderStyle", ButtonRenderStyle.Secondary);
        toolbar.AddComponentParameter(35, "RenderStyleMode", ToolbarItemRenderStyleMode.Outline);
        toolbar.AddComponentParameter(36, "IconCssClass", "fas fa-sync");
        toolbar.AddComponentParameter(37, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
        toolbar.CloseComponent();
    }

    /// <summary>
    /// Enable rules differ by item. Create needs more than one selected row, assign exactly one,
    /// print at least one, and revoke at least one whose first selected attendee is not Present.
    /// Labels show the count when more than one row is selected.
    /// </summary>
    private void BuildBadgeItems(RenderTreeBuilder items)
    {
        items.OpenComponent<DxToolbarItem>(0);
        items.AddComponentParameter(1, "Text", SelectedItemsCount <= 1 ? "Ausweis erstellen" : $"{SelectedItemsCount} Ausweise erstellen");
        items.AddComponentParameter(2, "Tooltip", "Ausweis erstellen");
        items.AddComponentParameter(3, "RenderStyle", ButtonRenderStyle.Secondary);
        items.AddComponentParameter(4, "IconCssClass", "fas fa-square-plus");
        items.AddComponentParameter(5, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => CreateBadge(false)));
        items.AddComponentParameter(6, "Enabled", SelectedItemsCount > 1 && Entity!.IsEditable);
        items.CloseComponent();

        items.OpenComponent<DxToolbarItem>(7);
        items.AddComponentParameter(8, "Text", "Ausweis zuweisen");
        items.AddComponentParameter(9, "Tooltip", "Ausweis zuweisen");
        items.AddComponentParameter(10, "RenderStyle", ButtonRenderStyle.Secondary);
        items.AddComponentParameter(11, "IconCssClass", "fas fa-magnifying-glass");
        items.AddComponentParameter(12, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ShowAssignBadgeRequest));
        items.AddComponentParameter(13, "Enabled", SelectedItemsCount == 1 && Entity!.IsEditable);
        items.CloseComponent();

        items.OpenComponent<DxToolbarItem>(14);
        items.AddComponentParameter(15, "Text", SelectedItemsCount <= 1 ? "Ausweis drucken" : $"{SelectedItemsCount} Ausweise drucken");
        items.AddComponentParameter(16, "Tooltip", "Ausweis drucken");
        items.AddComponentParameter(17, "RenderStyle", ButtonRenderStyle.Secondary);
        items.AddComponentParameter(18, "IconCssClass", "fas fa-print");
        items.AddComponentParameter(19, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => CreateBadge(true)));
        items.AddComponentParameter(20, "Enabled", SelectedItemsCount > 0 && Entity!.IsEditable);
        items.CloseComponent();

        items.OpenComponent<DxToolbarItem>(21);
        items.AddComponentParameter(22, "Text", SelectedItemsCount <= 1 ? "Ausweis entziehen" : $"{SelectedItemsCount} Ausweise entziehen");
        items.AddComponentParameter(23, "Tooltip", "Ausweis entziehen");
        items.AddComponentParameter(24, "RenderStyle", ButtonRenderStyle.Secondary);
        items.AddComponentParameter(25, "IconCssClass", "fas fa-square-minus");
        items.AddComponentParameter(26, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, RevokeBadge));
        // && evaluates left to right, so FirstSelectedAttendee is dereferenced only after the
        // count is at least 1. The Present test looks only at the first selected attendee.
        items.AddComponentParameter(27, "Enabled", SelectedItemsCount > 0 && Entity!.IsEditable && FirstSelectedAttendee!.Status != AttendanceState.Present);
        items.CloseComponent();
    }

    /// <summary>
    /// The mail menu's single item sends invitations and needs at least one selected row on an
    /// editable event.
    /// </summary>
    private void BuildMailItems(RenderTreeBuilder items)
    {
        items.OpenComponent<DxToolbarItem>(0);
        items.AddComponentParameter(1, "Text", SelectedItemsCount <= 1 ? "Einladung senden" : $"{SelectedItemsCount} Einladungen senden");
        items.AddComponentParameter(2, "Tooltip", "Einladung senden");
        items.AddComponentParameter(3, "RenderStyle", ButtonRenderStyle.Secondary);
        items.AddComponentParameter(4, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, SendInvitations));
        items.AddComponentParameter(5, "Enabled", SelectedItemsCount > 0 && Entity!.IsEditable);
        items.CloseComponent();
    }

    /// <summary>
    /// Declares a selection column, a per-row action template, status, first name, last name
    /// (sorted ascending by default) and company.
    /// </summary>
    private void BuildGridColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<DxGridSelectionColumn>(0);
        columns.AddComponentParameter(1, "Width", "30px");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(2);
        columns.AddComponentParameter(3, "Width", "105px");
        // Each row's DataItem is cast to Attendee and handed to the action template.
        columns.AddComponentParameter(4, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
        {
            cell.OpenComponent<ActionAttendeeGridDisplayTemplate>(0);
            cell.AddComponentParameter(1, "Attendee", (Attendee)context.DataItem);
            cell.CloseComponent();
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(5);
        columns.AddComponentParameter(6, "FieldName", "Status");
        columns.AddComponentParameter(7, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
        {
            if (context.DataItem is Attendee attendee)
            {
                cell.OpenComponent<AttendeeStatusIcon>(0);
                cell.AddComponentParameter(1, "ShowText", true);
                cell.AddComponentParameter(2, "State", attendee.Status);
                cell.CloseComponent();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(8);
        columns.AddComponentParameter(9, "FieldName", "FirstName");
        columns.AddComponentParameter(10, "Caption", "Vorname");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(11);
        columns.AddComponentParameter(12, "FieldName", "LastName");
        columns.AddComponentParameter(13, "Caption", "Nachname");
        columns.AddComponentParameter(14, "SortOrder", GridColumnSortOrder.Ascending);
        columns.AddComponentParameter(15, "SortIndex", 0);
        columns.AddComponentParameter(16, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
        {
            if (context.DataItem is Attendee attendee)
            {
                // For a nullable PersonId the comparison is false when null, so rows without a
                // person show plain text instead of a detail link.
                if (attendee.PersonId > 0)
                {
                    cell.OpenElement(0, "a");
                    cell.AddAttribute(1, "href", $"detail/person/{attendee.PersonId}");
                    cell.AddContent(2, attendee.LastName);
                    cell.CloseElement();
                    return;
                }

                cell.OpenElement(3, "span");
                cell.AddContent(4, attendee.LastName);
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(17);
        columns.AddComponentParameter(18, "FieldName", "CompanyName");
        columns.AddComponentParameter(19, "Caption", "Firma");
        columns.CloseComponent();
    }

    /// <summary>
    /// Both request dialogs are always rendered. The badge and document dialogs exist only while a
    /// first selected attendee exists, and they receive it through a cascading value named
    /// "Attendee", so they always refer to the current first selection.
    /// </summary>
    private void BuildDialogs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::SyveTor.Components.RequestDialog>(300);
        builder.AddComponentParameter(301, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseCheckInRequest));
        builder.AddComponentParameter(302, "Title", "Jetzt buchen");
        builder.AddComponentParameter(303, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "p");
            content.AddContent(1, GetBookingConfirmationText());
            content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(304, dialog => _checkInDialog = (global::SyveTor.Components.RequestDialog)dialog);
        builder.CloseComponent();

        builder.OpenComponent<global::SyveTor.Components.RequestDialog>(305);
        builder.AddComponentParameter(306, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseMultiSBRequest));
        builder.AddComponentParameter(307, "Title", "Jetzt zuweisen");
        builder.AddComponentParameter(308, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "p");
            content.AddContent(1, GetSelectedForMultiSB());
            content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(309, dialog => _multiSBDialog = (global::SyveTor.Components.RequestDialog)dialog);
        builder.CloseComponent();

        if (FirstSelectedAttendee is not null)
        {
            builder.OpenComponent<CascadingValue<Attendee>>(310);
            builder.AddComponentParameter(311, "Value", FirstSelectedAttendee);
            builder.AddComponentParameter(312, "Name", "Attendee");
            builder.AddComponentParameter(313, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AssignBadgeDialog>(0);
                content.AddComponentParameter(1, "Attendee", FirstSelectedAttendee);
                content.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseAssignBadgeRequest));
                content.AddComponentReferenceCapture(3, dialog => _assignBadgeDialog = (AssignBadgeDialog)dialog);
                content.CloseComponent();

                content.OpenComponent<AssignPersonDocumentDialog>(4);
                content.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseAssignPersonDocumentRequest));
                content.AddComponentReferenceCapture(6, dialog => _assignPersonDocumentDialog = (AssignPersonDocumentDialog)dialog);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
