/*
 * Drives the kiosk page DevicePage in bUnit as a visitor would, on the shared test app's services
 * and database. The constructor adds a client with one location, picks the default language and
 * sets up the signature module's JavaScript calls. Each test builds an attendee type, optionally
 * with a signable document copied into the documents folder. It then saves a device through
 * DeviceService and renders the page with that device's id and token. The test clicks through the
 * steps and polls the database afterwards, because saving finishes after the last render.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components.Pages;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Kiosk;

/// <summary>The kiosk devices on /device/{id}/{token} walked as a visitor does, on the program's services.</summary>
public class KioskTests : PageTest
{
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
    /// <summary>
    /// _n is an eight-character suffix cut from a fresh GUID. It keeps this test's names, files and
    /// search strings apart from other tests that share the same database.
    /// </summary>
    private readonly string _n = Guid.NewGuid().ToString("N")[..8];
    private readonly Location _location;
    private readonly Language _language;
    private int _deviceId;
    private string _token = "";

    public KioskTests()
    {
        // The client is saved together with its location in one Add, and Single takes that nested
        // location back with its generated key.
        _location = App.Add(new Client { Name = "Kiosk " + _n, Locations = { new Location { Name = "Kiosk " + _n } } }).Locations.Single();
        using var db = Db();
        _language = db.Languages.First(l => l.IsDefault);
        // SignatureIsEmpty answers false and SignatureGetData answers Png as a data URL, so the
        // signing step has a drawing to save.
        var pad = JSInterop.SetupModule("./js/site.signature.js");
        pad.Setup<bool>("SignatureIsEmpty").SetResult(false);
        pad.Setup<string>("SignatureGetData").SetResult("data:image/png;base64," + Png);
    }

    private ApplicationDbContext Db() => App.Db();

    private AttendeeType NewType(bool withDocument)
    {
        using var db = Db();
        var type = new AttendeeType { Name = "Type " + _n, DefaultLayoutId = db.PrintLayouts.First(l => l.IsDefault).Id };
        if (withDocument)
        {
            // The document file is a copy of the form.frx template, named after _n, in
            // DocumentService.DocumentsDir, which is where DocumentFile.FileName points.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Templates", "Documents", "form.frx"), Path.Combine(DocumentService.DocumentsDir, _n + ".frx"));
            type.Documents.Add(new Document { Name = "Rules " + _n, Type = DocumentType.SignSafetyInstructions, Files = { new DocumentFile { FileName = _n + ".frx", LanguageId = _language.Id } } });
        }
        return App.Add(type);
    }

    /// <summary>
    /// The event runs from an hour ago to two hours ahead at the test location, so a check-in now
    /// falls inside it. It has a host contact and one guest attendee of the given type.
    /// </summary>
    private Attendee Invited(AttendeeType type) => App.Add(new Event
    {
        Description = "Visit " + _n, StartDate = DateTime.Now.AddHours(-1), EndDate = DateTime.Now.AddHours(2), LocationId = _location.Id, AttendeeTypeId = type.Id,
        ContactPerson = new Person { FirstName = "Host", LastName = _n, CanHost = true },
        Attendees = { new Attendee { Person = new Person { FirstName = "Guest", LastName = _n, LanguageId = _language.Id }, FirstName = "Guest", LastName = _n, AttendeeTypeId = type.Id } }
    }).Attendees.Single();

    /// <summary>Saves a device as /edit/device does and opens its kiosk page.</summary>
    private async Task<IRenderedComponent<DevicePage>> OpenDevice(AttendeeType type, DeviceRole role = DeviceRole.SelfCheckin, bool selfRegistration = false)
    {
        var printerId = await App.Get<PrinterService>().GetSystemDefaultPrinterId();
        // SaveEditDto is given id 0 and returns the new device's id. Badge printing goes to the
        // system default printer, and the timeout is switched off.
        _deviceId = await App.Get<DeviceService>().SaveEditDto(0, new EditDeviceDto
        {
            Name = "Kiosk " + _n, Role = role, LocationId = _location.Id, AttendeeTypeId = type.Id, UseSelfRegistration = selfRegistration,
            Languages = [new ListLanguageDto { Id = _language.Id }], EnableTimeout = false, DocumentTimeoutInSeconds = 0, EnableBadgePrinting = true, BadgePrinterId = printerId
        });
        using var db = Db();
        // The token is read back from the stored device, because the page takes both id and token
        // as parameters.
        _token = db.Devices.Single(d => d.Id == _deviceId).Token;
        return Render<DevicePage>(p => p.Add(x => x.Id, _deviceId).Add(x => x.Token, _token));
    }

    private static void CheckInWith(IRenderedComponent<DevicePage> page, string code)
    {
        // button.p-5 starts check-in. The code goes into the first input, and Enter submits it.
        page.Find("button.p-5").Click();
        page.Find("input").Change(code);
        page.Find("input").KeyUp(new KeyboardEventArgs { Key = "Enter" });
    }

    /// <summary>Accepts the document and signs on the pad (the footer's second button on both steps).</summary>
    private static void AcceptAndSign(IRenderedComponent<DevicePage> page)
    {
        page.WaitForAssertion(() => Assert.Contains("Rules", page.Find("h3").TextContent));
        // The footer's button at index 1 accepts on the document step and saves on the signature
        // step. Waiting for the canvas keeps the second click from landing on the document step
        // again.
        page.FindAll("button.device-btn")[1].Click();
        page.WaitForElement("canvas#signature");
        page.FindAll("button.device-btn")[1].Click();
    }

    /// <summary>Saving runs on after the last render: wait for its outcome.</summary>
    private static void Eventually(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10000));

    private void SignedPdf(int? personId)
    {
        using var db = Db();
        // The signed file exists only once its PersonDocument row is written, so the row is
        // awaited first. The file under Signed must then begin with the PDF header %PDF.
        Eventually(() => db.PersonDocument.Any(d => d.PersonId == personId));
        var signed = db.PersonDocument.Single(d => d.PersonId == personId);
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(DocumentService.DocumentsDir, "Signed", signed.FileName!)));
    }

    [Fact]
    public async Task An_invitation_code_checks_the_attendee_in_with_a_signed_document()
    {
        var type = NewType(true);
        var attendee = Invited(type);
        // An invitation with a freshly generated code for the attendee's person and event; this
        // code is what the visitor types.
        var code = App.Add(new Invitation { InvitationCode = Invitation.GenerateInvitationCode(), PersonId = attendee.PersonId!.Value, EventId = attendee.EventId }).InvitationCode!;
        var page = await OpenDevice(type);

        CheckInWith(page, code);
        AcceptAndSign(page);

        using var db = Db();
        // AsNoTracking makes every poll read the row fresh. Otherwise the context would keep
        // returning the copy it tracked on the first read.
        Eventually(() => db.Attendees.AsNoTracking().Single(a => a.Id == attendee.Id).Status == AttendanceState.Present);
        SignedPdf(attendee.PersonId);
    }

    [Fact]
    public async Task A_spontaneous_registration_makes_a_person_and_an_attendee_with_a_queued_badge_print()
    {
        var host = App.Add(new Person { FirstName = "Host", LastName = _n, CanHost = true });
        // Two more hosts share the last name _n: one is blocked at an open company, the other is
        // unblocked at a blocked company. A search for _n therefore reaches all three.
        App.Add(new Person { FirstName = "Barred", LastName = _n, CanHost = true, IsBlocked = true, Company = new Company { Name = "Open " + _n } });
        App.Add(new Person { FirstName = "Closed", LastName = _n, CanHost = true, Company = new Company { Name = "Shut " + _n, IsBlocked = true } });
        var page = await OpenDevice(NewType(false), selfRegistration: true);

        // Start opens the next step, and button.m-4 picks self-registration. The first two form
        // inputs take the first and last name.
        page.Find("button.p-5").Click();
        page.Find("button.m-4").Click();
        var fields = page.FindAll("#register-form input");
        fields[0].Change("Walk");
        fields[1].Change("In" + _n);
        page.Find("#register-form").Submit();
        // The host grid appears after the submit, and typing _n into its first input filters it.
        page.WaitForElement("tr.dxbl-grid-filter-row, table");
        page.Find("input").Change(_n);
        // Neither the blocked host at an unblocked company nor the host at a blocked company is offered.
        page.WaitForAssertion(() => Assert.Equal([$"Host {_n}"], page.FindAll("tbody tr").Select(r => r.QuerySelector("span")!.TextContent)));
        // Clicking is retried until the row of the filtered host is there. Footer button 1 then
        // confirms the choice.
        page.WaitForAssertion(() => page.FindAll("tr").Single(r => r.TextContent.Contains(_n)).Click());
        page.FindAll("button.device-btn")[1].Click();

        using var db = Db();
        // The test is done once a badge for the new attendee exists and a job with EntitySource
        // "Badge" points at that badge, which means the print is queued.
        Eventually(() => db.Badges.Any(b => b.Attendee!.LastName == "In" + _n && db.Jobs.Any(j => j.EntitySource == "Badge" && j.SourceId == b.Id)));
        var attendee = db.Attendees.Include(a => a.Person).Include(a => a.Event).Single(a => a.LastName == "In" + _n);
        Assert.Equal(("Walk", AttendanceState.Present, host.Id), (attendee.Person!.FirstName, attendee.Status, attendee.Event!.ContactPersonId));
    }

    [Fact]
    public async Task A_self_registered_email_finds_the_stored_person_ignoring_case_but_not_as_a_pattern()
    {
        var stored = App.Add(new Person { FirstName = "Max", LastName = _n, EmailAddress = $"Max.x{_n}@Firma.de" });
        Task<PersonEditDto> Find(string email) => App.Get<PersonService>().FindOrCreatePersonAsync(new SelfRegisterModel { FirstName = "Max", LastName = _n, EmailAddress = email });

        Assert.Equal(stored.Id, (await Find($"max.x{_n}@firma.de")).Id);
        // With "_" in place of "x", this address would match the stored one under LIKE pattern
        // rules. The returned Id 0 shows it was not matched.
        Assert.Equal(0, (await Find($"max._{_n}@firma.de")).Id);
    }

    [Fact]
    public async Task A_wrong_code_shows_the_error_step_and_returns_to_the_start()
    {
        var page = await OpenDevice(NewType(false));

        CheckInWith(page, "XYZ" + _n);

        // A wrong code leads to the error step, whose heading contains "ungültiger Code".
        page.WaitForAssertion(() => Assert.Contains("ungültiger Code", page.Find("h1.display-5").TextContent));
        Services.GetRequiredService<TimerService>().SetTimer(1); // the step's reset timer, due now
        var navigation = Services.GetRequiredService<NavigationManager>();
        // Back at the start, the page has navigated to the device's own URL again.
        Eventually(() => navigation.Uri.EndsWith($"/device/{_deviceId}/{_token}"));
    }

    [Fact]
    public async Task The_signature_pad_saves_the_signed_pdf_of_a_started_attendee()
    {
        var type = NewType(true);
        var attendee = Invited(type);
        var page = await OpenDevice(type, DeviceRole.SignatureDevice);

        // StartAction on the shared device state starts this attendee's action on the signature
        // device. That puts the page on the document step which AcceptAndSign waits for.
        Assert.True(App.Get<DeviceService>().State.StartAction(_deviceId, attendee.Id).IsSuccess);
        AcceptAndSign(page);

        SignedPdf(attendee.PersonId);
    }
}
