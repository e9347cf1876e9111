/*
 * Runs a self check-in and check-out kiosk as a Blazor component whose markup is built by hand,
 * showing one child step component at a time according to ProcessItem.CurrentStep. Each step
 * component reports back through an EventCallback (OnCode, OnRegister, OnContactPerson,
 * OnSignature, AfterDataOverview), which updates the shared DeviceProcessItem and moves to the
 * next step through ChangeStep. AssignData resolves the person, then the event, then the
 * documents, in that order, and routes to the documents step, the signature step or straight to
 * FinishProcess. FinishProcess saves the registration, documents and booking, and may print a
 * badge. Exceptions in these two methods end in the Error step, and both outcomes start a timer
 * that reloads the device URL, which builds the whole component again from scratch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using static SyveTor.Components.Shared.Alert;
using System.Threading.Tasks;

namespace SyveTor.Components;

/// <summary>
/// Implements both dispose interfaces: Dispose releases the token source and the service scope,
/// while DisposeAsync releases only the JavaScript module.
/// </summary>
public class SelfCheckinDeviceContainer : ComponentBase, IDisposable, IAsyncDisposable
{
    private const bool DATA_OVERVIEW_ACTIVE = false;

    /// <summary>
    /// Cancelled by Abort just before the page reload; its token is passed to the language lookup
    /// in AssignPerson.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    [Inject] private ICulturedStringLocalizer<App> Locale { get; set; }
    /// <summary>
    /// Placeholder built from an empty DeviceDto, so that properties such as SendMail have a
    /// non-null item before OnInitialized replaces it through ResetDevice.
    /// </summary>
    private DeviceProcessItem ProcessItem { get; set; } = new(new DeviceDto());
    /// <summary>
    /// Set only when the device uses a timeout; DisposeAsync releases it if it was loaded.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// Created in OnInitialized and disposed in Dispose; the ??= there leaves an existing scope
    /// untouched.
    /// </summary>
    private IServiceScope ServiceScope { get; set; }
    private RequestDialog? AbortRequest { get; set; }
    /// <summary>
    /// The null-conditional makes this false when there is no contact person, as well as when the
    /// address is missing or mail is not configured.
    /// </summary>
    private bool SendMail => ProcessItem.PersonModel.ContactPerson?.EmailAddress != null && MailService.IsMailConfigured();

    /// <summary>
    /// firstRender is not checked, so while UseTimeout is set the module import and the idleTimer
    /// call repeat after every render. The device timeout is given in seconds and converted to
    /// milliseconds for the script, e.g. 90 becomes 90000.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (ProcessItem.UseTimeout)
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./js/site.device.js");
            await _module.InvokeVoidAsync("idleTimer", ProcessItem.Device.TimeoutInSeconds * 1000);
        }
    }

    /// <summary>
    /// Supplies the reload URL, the location and the badge printer, and is the source ResetDevice
    /// builds ProcessItem from. BuildRenderTree shows only a notice when it is null.
    /// </summary>
    [Parameter] public DeviceDto Device { get; set; } = null!;

    [Inject] private DeviceService DeviceService { get; set; } = null!;
    [Inject] private PresenceStateProvider PresenceState { get; set; } = null!;
    [Inject] private PersonDocumentService PersonDocumentService { get; set; } = null!;
    [Inject] private DocumentService DocumentService { get; set; } = null!;

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private IWebHostEnvironment HostEnvironment { get; set; } = null!;
    [Inject] private LicenseService LicenseService { get; set; } = null!;
    [Inject] protected EventService EventService { get; set; } = null!;
    [Inject] protected EventEditService EventEditService { get; set; } = null!;
    [Inject] protected PersonService PersonService { get; set; } = null!;
    [Inject] protected LanguageService LanguageService { get; set; } = null!;
    [Inject] private BookingService BookingService { get; set; } = null!;
    [Inject] private ILogger<SelfCheckinDeviceContainer> Logger { get; set; } = null!;
    [Inject] private BadgeService BadgeService { get; set; } = null!;
    [Inject] private InvitationService InvitationService { get; set; } = null!;
    [Inject] private TimerService Timer { get; set; } = null!;
    [Inject] private Services.MailSender.MailSenderService MailService { get; set; } = null!;
    [Inject] private IServiceScopeFactory ScopeFactory { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// The ProcessItem built here starts at whatever CurrentStep DeviceProcessItem sets for a new
    /// item.
    /// </summary>
    protected override void OnInitialized()
    {
        ServiceScope ??= ScopeFactory.CreateScope();
        ResetDevice();
    }

    /// <summary>
    /// Errors stay on screen for 10 seconds (10 * 1000 ms) and successes for 2 seconds before
    /// TimerElapsedHandler reloads the start URL. The handler is added on every call.
    /// </summary>
    private void StartResetTimer(bool isError)
    {
        Timer.SetTimer(isError ? 10 * 1000 : 2 * 1000);
        Timer.OnElapsed += TimerElapsedHandler;
    }

    /// <summary>
    /// Does not reset state in place; the forced reload in RedirectToStart gives a fresh component
    /// and ProcessItem.
    /// </summary>
    private void TimerElapsedHandler(ElapsedEventArgs e)
    {
        RedirectToStart();
    }


    /// <summary>
    /// Setting the current step again is a no-op and does not re-render. Otherwise the render
    /// request goes through InvokeAsync so it runs on the renderer's dispatcher; the returned task
    /// is not awaited.
    /// </summary>
    private void ChangeStep(DeviceProcessState step)
    {
        if (ProcessItem.CurrentStep == step) return;
        ProcessItem.CurrentStep = step;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Both start actions lead to the Badge step, where a code is scanned; they differ only in
    /// direction and target action, which later decide the saving, the checks and badge printing.
    /// </summary>
    private void StartCheckIn()
    {
        ProcessItem.BookingDirection = Direction.In;
        ProcessItem.TargetAction = DeviceTargetAction.CheckIn;
        ChangeStep(DeviceProcessState.Badge);
    }

    private void StartCheckOut()
    {
        ProcessItem.BookingDirection = Direction.Out;
        ProcessItem.TargetAction = DeviceTargetAction.CheckOut;

        ChangeStep(DeviceProcessState.Badge);
    }

    /// <summary>
    /// AbortRequest is filled by the reference capture in BuildRenderTree, which only exists when
    /// Device is not null.
    /// </summary>
    private void ShowAbortRequest()
    {
        AbortRequest.Show();
    }

    /// <summary>
    /// The dialog passes true for its OK button; any other answer keeps the current step.
    /// </summary>
    private void AbortRequestSubmit(bool submit)
    {
        if (!submit)
            return;
        Abort();
    }

    /// <summary>
    /// The token is cancelled before the reload, so work still holding it can stop.
    /// </summary>
    private void Abort()
    {
        _cancellationTokenSource.Cancel();
        RedirectToStart();
    }

    private void RedirectToStart()
    {
        // forceLoad true makes the browser reload the page instead of routing inside the app,
        // which discards this component and all process state.
        this.NavigationManager.NavigateTo($"/device/{Device.Id.ToString()}/{Device.Token}", true);
    }

    /// <summary>
    /// The model argument is not read; AssignPerson takes the registration data from
    /// ProcessItem.RegisterModel instead.
    /// </summary>
    private async Task OnRegister(SelfRegisterModel model)
    {
        await AssignData();
    }

    /// <summary>
    /// An empty or null code means the visitor chose to register. Otherwise the prefix picks the
    /// lookup: "INV:" for invitations and "BDG:" for badges, with the full code, prefix included,
    /// passed to the service. Unknown prefixes and unknown codes all end in the Error step with the
    /// 10-second reset.
    /// </summary>
    private async Task OnCode(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            ProcessItem.TargetAction = DeviceTargetAction.Registration;
            // is not > 0 holds for null, zero and negative ids, so a device without a fixed
            // attendee type first asks the visitor for one.
            ChangeStep(ProcessItem.Device.AttendeeTypeId is not > 0
                ? DeviceProcessState.AttendeeType
                : DeviceProcessState.Register);
        }
        else
        {
            if (code.StartsWith("INV:"))
            {
                var invitation = await InvitationService.LoadAsync(code);

                if (invitation is null)
                {
                    ProcessItem.ErrorMessage = "Es wurde ein ungültiger Code übermittelt.";
                    ChangeStep(DeviceProcessState.Error);
                    StartResetTimer(true);
                    return;
                }

                await OnInvitation(invitation);
            }
            else if (code.StartsWith("BDG:"))
            {
                var badge = await BadgeService.GetBadgeByCodeAsync(code);
                if (badge is null)
                {
                    ProcessItem.ErrorMessage = "Es wurde ein ungültiger Code übermittelt.";
                    ChangeStep(DeviceProcessState.Error);
                    StartResetTimer(true);
                    return;
                }

                await OnBadge(badge);
            }
            else
            {
                ProcessItem.ErrorMessage = "Es wurde ein ungültiger Code übermittelt.";
                ChangeStep(DeviceProcessState.Error);
                StartResetTimer(true);
            }
        }
    }

    /// <summary>
    /// Setting EventId makes AssignEvent load the invited event directly, the first of its lookups.
    /// </summary>
    private async Task OnInvitation(Invitation invitation)
    {
        ProcessItem.PersonModel.PersonId = invitation.PersonId;
        ProcessItem.PersonModel.EventId = invitation.EventId;
        await AssignData();
    }

    /// <summary>
    /// Missing ids become 0, which AssignPerson and AssignEvent treat as absent because they only
    /// act on values above zero.
    /// </summary>
    private async Task OnBadge(Badge badge)
    {
        ProcessItem.PersonModel.PersonId = badge.PersonId.GetValueOrDefault();
        ProcessItem.PersonModel.AttendeeId = badge.AttendeeId.GetValueOrDefault();
        await AssignData();
    }

    /// <summary>
    /// Called after the contact person step that AssignData chose when a new event had no contact
    /// person. On re-entry AssignData keeps the existing person and event, because AssignPerson and
    /// AssignEvent both return early once these are set.
    /// </summary>
    private async Task OnContactPerson()
    {
        var model = ProcessItem.PersonModel;

        if (model.ContactPersonId < 1)
            throw new ServiceException("Es wurde kein Ansprechpartner ausgewählt.");
        if (model.Event is null)
            throw new ServiceException("Es wurde kein Termin erstellt.");

        if (model.ContactPersonId > 0)
            model.Event.ContactPersonId = model.ContactPersonId;

        await AssignData();
    }

    /// <summary>
    /// Builds an event that exists only in the model until FinishProcess saves the registration;
    /// its one attendee is copied from the resolved person.
    /// </summary>
    private async Task CreateNewEvent()
    {
        var model = ProcessItem.PersonModel;

        if (model.Person is null)
            throw new ServiceException("Es wurde keine Person ausgewählt.");


        // ContactPersonId can still be 0 here on the first pass, which is what makes AssignEvent
        // send the visitor to the contact person step.
        model.Event = await EventEditService.CreateNewEvent(Device.LocationId, ProcessItem.AttendeeTypeId,
            model.ContactPersonId,
            CancellationToken.None);

        model.Event.Description = CreateEventName(model.Person);

        model.Attendee = new Attendee
        {
            FirstName = model.Person.FirstName,
            LastName = model.Person.LastName,
            CompanyName = model.Company?.Name,
            AttendeeTypeId = model.Event.AttendeeTypeId
        };

        // A person not yet stored has Id 0, so the attendee stays unlinked until the registration
        // is saved.
        if (model.Person.Id > 0)
            model.Attendee.PersonId = model.Person.Id;

        model.Event.Attendees.Add(model.Attendee);
    }

    /// <summary>
    /// Prefers the full name and falls back to the last name alone once the text exceeds 50
    /// characters. With a 20-character first name and a 20-character last name, 14 prefix
    /// characters + 20 + 1 space + 20 = 55, so only the last name is used. The fallback itself is
    /// not length-checked.
    /// </summary>
    private string CreateEventName(PersonEditDto participatingPerson)
    {
        var name = $"Spontanbesuch {participatingPerson.FirstName} {participatingPerson.LastName}";

        if (name.Length <= 50)
            return name;

        return $"Spontanbesuch {participatingPerson.LastName}";
    }

    /// <summary>
    /// The one signature string is stored for every accepted document that SaveDocuments assigns.
    /// </summary>
    private async Task OnSignature(string signatureData)
    {
        ProcessItem.SignatureData = signatureData;
        await FinishProcess();
    }

    /// <summary>
    /// Any exception from the lookups, including the fixed-message ServiceExceptions, lands in the
    /// catch below, so the visitor sees its message.
    /// </summary>
    private async Task AssignData()
    {
        try
        {
            await AssignPerson();

            // false means a newly created event has no contact person yet. OnContactPerson later
            // calls this method again to continue.
            if (await AssignEvent() is false)
            {
                ChangeStep(DeviceProcessState.ContactPerson);
                return;
            }

            // Double check-in is only detected for a known attendee on an existing event; new
            // people and new events cannot already be present.
            if (ProcessItem.PersonModel is { NewPerson: false, NewEvent: false, AttendeeId: > 0 })
            {
                if (PresenceState.AnyAttendee(ProcessItem.PersonModel.AttendeeId) &&
                    ProcessItem.BookingDirection == Direction.In)
                {
                    throw new ServiceException("Sie sind schon als anwesend gebucht.");
                }
            }

            await AssignDocuments();

            // Check-out skips documents and signature and books straight away.
            if (ProcessItem.BookingDirection == Direction.In)
            {
                if (ProcessItem.Documents.Any())
                {
                    ChangeStep(DeviceProcessState.Documents);
                }
                else if (ProcessItem.NeedsSignature)
                {
                    ChangeStep(DeviceProcessState.Signature);
                }
                else
                {
                    await FinishProcess();
                }
            }
            else
            {
                await FinishProcess();
            }
        }
        catch (Exception ex)
        {
            ProcessItem.ErrorMessage = ex.Message;
            ChangeStep(DeviceProcessState.Error);
            Logger.LogCritical(ex, "Exception was thrown in Device.{name}", nameof(AssignData));
            StartResetTimer(true);
        }
    }

    /// <summary>
    /// Returns at once when a person is already resolved, so re-entry through OnContactPerson keeps
    /// the earlier result.
    /// </summary>
    private async Task AssignPerson()
    {
        var model = ProcessItem.PersonModel;

        if (model.Person != null) return;

        // A badge may carry only an attendee id; the person id is derived from it, with 0 when
        // none is found.
        if (model.AttendeeId > 0 && model.PersonId < 1)
            model.PersonId =
                (await PersonService.GetPersonIdByAttendeeIdAsync(model.AttendeeId)).GetValueOrDefault();

        PersonEditDto person;
        if (model.PersonId > 0)
        {
            person = new PersonEditDto(await PersonService.GetAsync(model.PersonId));
            if (person is null)
                throw new ServiceException("Die Person konnte nicht gefunden werden.");
        }
        else
        {
            // With no known id the person comes from the data typed in the Register step.
            person = await PersonService.FindOrCreatePersonAsync(ProcessItem.RegisterModel);
        }

        model.Person = person;
        model.PersonId = person.Id;
        model.Company = person.Company;
        model.CompanyId = person.CompanyId;
        // Id 0 marks records not stored yet; AssignData's duplicate check relies on NewPerson.
        model.NewPerson = person.Id == 0;
        model.NewCompany = person.CompanyId == 0;

        // A person without a language gets the one matching the kiosk's UI culture.
        if (model.Person.LanguageId <= 0)
            model.Person.LanguageId =
                await LanguageService.GetIdByLocaleAsync(ProcessItem.UiCulture, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Looks the event up by the first id present: event id, then attendee id, then person with
    /// booking direction. Only an invalid event id throws at once. On check-in with no event found
    /// a new event is created; on check-out with none found it returns true while Event stays null.
    /// </summary>
    private async Task<bool> AssignEvent()
    {
        var model = ProcessItem.PersonModel;
        EditEventDto? eventFromId = null;
        if (model.Event is not null) return true;

        if (model.EventId > 0)
        {
            eventFromId = await EventService.GetAsync(model.EventId);
            if (eventFromId is null) throw new ServiceException("Die Einladung ist ungültig.");
        }
        else if (model.AttendeeId > 0)
        {
            eventFromId = await EventService.LoadByAttendeeIdAsync(model.AttendeeId);
        }
        else if (model.PersonId > 0)
        {
            eventFromId = await EventService.LoadByPersonAsync(model.PersonId, ProcessItem.BookingDirection);
        }

        if (eventFromId is null)
        {
            if (ProcessItem.BookingDirection == Direction.In)
            {
                model.NewEvent = true;
                await CreateNewEvent();
                // A null Event makes the comparison false, just like a contact person id of 0.
                return model.Event?.ContactPersonId > 0;
            }
        }
        else
        {
            // The attendee is matched by person id; with no match AttendeeId falls back to 0.
            model.Attendee = eventFromId.Attendees.FirstOrDefault(p => p.PersonId == model.PersonId);
            model.AttendeeId = model.Attendee?.Id ?? 0;
            model.Event = eventFromId;
            model.ContactPersonId = eventFromId.ContactPersonId;
            model.ContactPerson = new PersonListDto(eventFromId.ContactPerson);

            if (ProcessItem.BookingDirection == Direction.In)
            {
                // Check-in is allowed from midnight tomorrow backwards and until the end time: an
                // event starting tomorrow at 09:00 is rejected, one starting tomorrow at 00:00 or
                // earlier passes, and one whose EndDate is before now is rejected.
                if (eventFromId.StartDate > DateTime.Today.AddDays(1))
                    throw new ServiceException("Der Termin ist noch nicht angefangen!");

                if (eventFromId.EndDate < DateTime.Now)
                    throw new ServiceException("Der Termin ist vorbei, Sie können sich nicht mehr anmelden.");
            }
        }

        return true;
    }

    /// <summary>
    /// Documents are chosen by the event's attendee type and the person; a signature is needed
    /// exactly when at least one document is listed.
    /// </summary>
    private async Task AssignDocuments()
    {
        if (ProcessItem.PersonModel.Person == null) throw new InvalidOperationException();

        ProcessItem.Documents = await PersonDocumentService.GetSignDocumentsAsync(
            ProcessItem.PersonModel.Event.AttendeeTypeId,
            ProcessItem.PersonModel.PersonId);
            
        ProcessItem.NeedsSignature = ProcessItem.Documents.Any();
    }

    /// <summary>
    /// The Finish step is shown first, while the saving runs. The order matters: the registration
    /// is saved before the booking, which reads the attendee's Id.
    /// </summary>
    private async Task FinishProcess()
    {
        try
        {
            ChangeStep(DeviceProcessState.Finish);

            if (ProcessItem.BookingDirection == Direction.In)
                await EventEditService.SaveRegistration(ProcessItem.PersonModel);

            // Single document failures are logged and collected inside SaveDocuments and do not
            // reach the catch here.
            await SaveDocuments();
            await CreateCheckInOutBookingAsync();

            if (ProcessItem.BookingDirection == Direction.In)
            {
                try
                {
                    // Mail errors are swallowed so that a failed mail cannot turn a completed
                    // check-in into an error screen.
                    SendCheckInMail();
                }
                catch (Exception)
                {
                }

                // Badges are ensured only for visitors who registered or used a badge code; other
                // check-ins and all check-outs get none.
                if (ProcessItem.TargetAction is DeviceTargetAction.Registration or DeviceTargetAction.BadgeCode)
                {
                    var badgeId = await BadgeService.EnsureBadgeExists(ProcessItem.PersonModel.Attendee);

                    if (ProcessItem.Device.EnableBadgePrinting)
                    {
                        // A printer id below 1 means no printer is assigned, so printing goes by
                        // location instead.
                        if (Device.BadgePrinterId < 1)
                            await BadgeService.PrintBadgeAsync(badgeId, Device.LocationId);
                        else
                            await BadgeService.PrintBadgeOnPrinterAsync(badgeId, Device.BadgePrinterId);
                    }
                }
            }

            StartResetTimer(false);
        }
        catch (Exception ex)
        {
            ProcessItem.ErrorMessage = ex.Message;
            ChangeStep(DeviceProcessState.Error);
            Logger.LogCritical(ex, "Exception was thrown in Device.{name}", nameof(FinishProcess));
            StartResetTimer(true);
        }
    }

    /// <summary>
    /// Turns a failed booking result into a ServiceException, so FinishProcess shows its messages
    /// in the Error step.
    /// </summary>
    private async Task CreateCheckInOutBookingAsync()
    {
        var result = await BookingService.CreateAttendeeBookingAsync(ProcessItem.PersonModel.Attendee.Id,
            Device.LocationId, ProcessItem.BookingDirection);

        if (!result.IsSuccess)
            throw new ServiceException(result.Messages);
    }

    private void SendCheckInMail()
    {
        if (!SendMail) return;
        MailService.SendCheckInMail(ProcessItem.PersonModel.Attendee, ProcessItem.PersonModel.Event, ProcessItem.PersonModel.ContactPerson);
    }

    /// <summary>
    /// Each accepted document is assigned with the device name, the shared signature and the UI
    /// culture's language id. An exception for one document is logged and recorded as a failed
    /// Result, and the loop moves on to the next.
    /// </summary>
    private async Task<ResultCollection> SaveDocuments()
    {
        var results = new ResultCollection();

        var languageId =
            await LanguageService.GetIdByLocaleAsync(ProcessItem.UiCulture);

        foreach (var i in ProcessItem.AcceptedDocuments)
        {
            try
            {
                await PersonDocumentService.AssignDocument(
                    ProcessItem.PersonModel.Attendee,
                    i,
                    Device.Name,
                    ProcessItem.SignatureData,
                    "",
                    languageId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SaveDocuments: ({DeviceName}) '{Message}'", Device.Name, ex.Message);
                results.Add(Result.Fail(ex.Message));
            }
        }

        return results;
    }

    /// <summary>
    /// Shared by the Documents and DataOverview steps: a required signature comes next, otherwise
    /// the process finishes at once.
    /// </summary>
    private async Task AfterDataOverview()
    {
        if (ProcessItem.NeedsSignature)
        {
            ChangeStep(DeviceProcessState.Signature);
        }
        else
        {
            await FinishProcess();
        }
    }

    /// <summary>
    /// Also wired to the start screen's Abort. It replaces the whole process item and marks the
    /// device available again.
    /// </summary>
    private void ResetDevice()
    {
        ProcessItem = new DeviceProcessItem(Device);
        DeviceService.State.SetStatus(Device, DeviceStatus.Available);
    }

    public void Dispose()
    {
        _cancellationTokenSource?.Dispose();
        ServiceScope?.Dispose();
    }

    /// <summary>
    /// JSDisconnectedException is ignored because the browser connection may already be gone when
    /// the component is torn down.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, as Blazor's diffing requires. ProcessItem is cascaded
    /// to every step component, and BuildCurrentStep is passed as ChildContent, so each render
    /// shows the step that is current at that moment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-flex touch-none");

        if (Device != null)
        {
            builder.OpenComponent<CascadingValue<DeviceProcessItem>>(2);
            builder.AddComponentParameter(3, "Value", ProcessItem);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildCurrentStep);
            builder.CloseComponent();

            // The abort dialog is always in the tree while a device is loaded and only appears
            // when ShowAbortRequest calls Show.
            builder.OpenComponent<RequestDialog>(50);
            builder.AddComponentParameter(51, "OnClose", EventCallback.Factory.Create<bool>(this, AbortRequestSubmit));
            builder.AddComponentParameter(52, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(53, "OkButtonText",
                (string)Locale["ok", ProcessItem.UiCulture]);
            builder.AddComponentParameter(54, "CancelButtonText",
                (string)Locale["abort", ProcessItem.UiCulture]);
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(56, "p");
                content.AddAttribute(57, "class", "text-lg-start");
                content.AddContent(58,
                    (string)Locale["device_abort_question", ProcessItem.UiCulture]);
                content.CloseElement();
            }));
            // Reference capture fills AbortRequest so that ShowAbortRequest can open the dialog.
            builder.AddComponentReferenceCapture(59, value => AbortRequest = (RequestDialog)value);
            builder.CloseComponent();
        }
        else
        {
            // Without a device only a localized notice is rendered, and no abort dialog is
            // created.
            builder.OpenElement(60, "p");
            builder.AddContent(61,
                (string)Locale["device_no_device_loaded", ProcessItem.UiCulture]);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Maps each DeviceProcessState to one child component and wires its callbacks back to this
    /// class. Any state without a case shows a danger alert naming it.
    /// </summary>
    private void BuildCurrentStep(RenderTreeBuilder builder)
    {
        switch (ProcessItem.CurrentStep)
        {
            case DeviceProcessState.StartScreen:
                builder.OpenComponent<DeviceCheckinStartscreen>(5);
                builder.AddComponentParameter(6, "Abort", EventCallback.Factory.Create(this, ResetDevice));
                builder.AddComponentParameter(7, "CheckinClicked", EventCallback.Factory.Create(this, StartCheckIn));
                builder.AddComponentParameter(8, "CheckoutClicked", EventCallback.Factory.Create(this, StartCheckOut));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Finish:
                builder.OpenComponent<DeviceFinishModule>(9);
                builder.CloseComponent();
                break;

            case DeviceProcessState.LanguageSelect:
                builder.OpenComponent<DeviceLanguageSelector>(10);
                builder.AddComponentParameter(11, "Abort", EventCallback.Factory.Create(this, Abort));
                builder.AddComponentParameter(12, "ProcessFinished",
                    EventCallback.Factory.Create<bool>(this, () => ChangeStep(DeviceProcessState.StartScreen)));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Error:
                builder.OpenComponent<DeviceError>(13);
                builder.CloseComponent();
                break;

            case DeviceProcessState.Badge:
                builder.OpenComponent<DeviceCheckInOut>(14);
                builder.AddComponentParameter(15, "BadgeService", BadgeService);
                builder.AddComponentParameter(16, "InvitationService", InvitationService);
                builder.AddComponentParameter(17, "Abort", EventCallback.Factory.Create(this, Abort));
                builder.AddComponentParameter(18, "ProcessFinished", EventCallback.Factory.Create<string>(this, OnCode));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Register:
                builder.OpenComponent<DeviceRegisterModule>(19);
                builder.AddComponentParameter(20, "PersonService", PersonService);
                builder.AddComponentParameter(21, "EventService", EventService);
                builder.AddComponentParameter(22, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                builder.AddComponentParameter(23, "ProcessFinished",
                    EventCallback.Factory.Create<SelfRegisterModel>(this, OnRegister));
                builder.CloseComponent();
                break;

            case DeviceProcessState.AttendeeType:
                builder.OpenComponent<DeviceAttendeeTypeSelect>(24);
                builder.AddComponentParameter(25, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                // The selected value is ignored here; the callback only moves on to the Register
                // step.
                builder.AddComponentParameter(26, "ProcessFinished",
                    EventCallback.Factory.Create(this, (object _) => ChangeStep(DeviceProcessState.Register)));
                builder.CloseComponent();
                break;

            case DeviceProcessState.ContactPerson:
                builder.OpenComponent<DeviceContactPersonModule>(27);
                builder.AddComponentParameter(28, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                builder.AddComponentParameter(29, "ProcessFinished", EventCallback.Factory.Create(this, OnContactPerson));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Invitation:
                builder.OpenComponent<DeviceInvitation>(30);
                builder.AddComponentParameter(31, "InvitationService", InvitationService);
                builder.AddComponentParameter(32, "Abort", EventCallback.Factory.Create(this, Abort));
                builder.AddComponentParameter(33, "ProcessFinished",
                    EventCallback.Factory.Create<Invitation>(this, OnInvitation));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Documents:
                builder.OpenComponent<DeviceDocumentModule>(34);
                builder.AddComponentParameter(35, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                // After the documents come the signature or, without one, the saving.
                builder.AddComponentParameter(36, "ProcessFinished", EventCallback.Factory.Create(this, AfterDataOverview));
                builder.CloseComponent();
                break;

            case DeviceProcessState.DataOverview:
                builder.OpenComponent<DeviceDataOverviewModule>(37);
                builder.AddComponentParameter(38, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                builder.AddComponentParameter(39, "ProcessFinished", EventCallback.Factory.Create(this, AfterDataOverview));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Signature:
                builder.OpenComponent<DeviceSignatureModule>(40);
                builder.AddComponentParameter(41, "AbortRequested", EventCallback.Factory.Create(this, ShowAbortRequest));
                builder.AddComponentParameter(42, "SignatureSet", EventCallback.Factory.Create<string>(this, OnSignature));
                builder.CloseComponent();
                break;

            case DeviceProcessState.Canceled:
                builder.OpenComponent<DeviceAbortModule>(43);
                // Ends a canceled process with the same forced reload used after errors and
                // successes.
                builder.AddComponentParameter(44, "ProcessFinished", EventCallback.Factory.Create<bool>(this, RedirectToStart));
                builder.CloseComponent();
                break;

            default:
                builder.OpenComponent<Alert>(45);
                builder.AddComponentParameter(46, "Level", AlertLevel.Danger);
                builder.AddAttribute(47, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(48, "Not Implemented: ");
                    content.AddContent(49, ProcessItem.CurrentStep);
                }));
                builder.CloseComponent();
                break;
        }
    }
}
