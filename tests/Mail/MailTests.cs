using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Calendar = Ical.Net.Calendar;
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Services.MailSender;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.Mapping;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using SyveTor.Tests.Data;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Mail;

/// <summary>Mail templates, invitations with iCalendar, ICS intake and the mail job queue, on SQLite, without mail servers.</summary>
public class MailTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the database's connection string and
    /// factory are ready when the container is built.
    /// </summary>
    private readonly SqliteDb _db = new();
    private readonly ServiceProvider _services;
    /// <summary>
    /// The queue test sets SmtpPort and EvacuateMailAddress on this instance after the container is
    /// built.
    /// </summary>
    private readonly SmtpSettings _smtp = new() { From = "visit@localhost", NoAuth = true, EnableSsl = false, SmtpServer = "127.0.0.1" };

    static MailTests()
    {
        // The static constructor copies the report templates once for the class, before any test
        // runs.
        StateInitializer.CopyReportTemplates();
    }

    public MailTests()
    {
        var mapping = new TypeAdapterConfig();
        // Mapping registers are scanned from the assembly holding IcsMappingRegister into a config
        // of its own, which the Mapper receives.
        mapping.Scan(typeof(IcsMappingRegister).Assembly);
        // The in-memory ConnectionStrings:DefaultConnection points at the same SQLite file as the
        // factory.
        var config = new ConfigurationBuilder().AddInMemoryCollection([new("ConnectionStrings:DefaultConnection", _db.Config.DefaultConnection)]).Build();
        // Settings and queues are singletons. The remaining services are scoped, and Get resolves
        // them from the root provider, so each one is made once per test.
        _services = new ServiceCollection().AddLogging()
            .AddSingleton<IConfiguration>(config).AddSingleton<IDbContextFactory<ApplicationDbContext>>(_db.Factory)
            .AddSingleton<IMapper>(new Mapper(mapping))
            .AddSingleton(new Settings<SmtpSettings>(_smtp, SettingsScope.Email))
            .AddSingleton(new Settings<ImapSettings>(new ImapSettings { IcsMailAddress = "inbox@localhost" }, SettingsScope.Ics))
            .AddSingleton(new Settings<SystemSettings>(new SystemSettings(), SettingsScope.System))
            .AddSingleton(new Settings<AccessSettings>(new AccessSettings(), SettingsScope.Access))
            .AddSingleton<AccessExportStateProvider>().AddSingleton<PrintJobQueue>().AddSingleton<MailJobQueue>()
            .AddScoped<ReportService>().AddScoped<PrintLayoutService>().AddScoped<JobService>().AddScoped<PrinterService>()
            .AddScoped<AttendeeService>().AddScoped<ActivityLogService>()
            .AddScoped<MailSenderService>().AddScoped<InvitationService>().AddScoped<IcsService>()
            .BuildServiceProvider();
    }

    public void Dispose()
    {
        _services.Dispose();
        _db.Dispose();
    }

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Take pulls the next queued mail job, whose Message is the MimeMessage the sender built. Only
    /// the queue test starts a worker that drains the queue.
    /// </summary>
    private MimeMessage TakeMail() => (MimeMessage)Get<MailJobQueue>().Take().Message;

    private Person Host() => _db.Add(new Person { FirstName = "Eva", LastName = "Host", EmailAddress = "host@localhost", CanHost = true });

    /// <summary>
    /// The event runs on 4 Mar 2025 from 09:00 to 11:30, with ICS sequence 3 and uid audit-1, which
    /// the invitation test expects back in its calendar. Its attendee type, layout and location are
    /// created along with it.
    /// </summary>
    private Event NewEvent(Person host) => _db.Add(new Event
    {
        Description = "Audit", StartDate = new DateTime(2025, 3, 4, 9, 0, 0), EndDate = new DateTime(2025, 3, 4, 11, 30, 0),
        ContactPersonId = host.Id, IcsSequence = 3, ExtUid = "audit-1",
        AttendeeType = new AttendeeType { Name = "Guest", IsDefault = true, DefaultLayout = new PrintLayout { Name = "Badge", FileName = "default_badge.frx" } },
        LocationId = _db.Add(new Client { Name = "Site", Locations = { new Location { Name = "Main", IsDefault = true } } }).Locations.Single().Id
    });

    [Fact]
    public void The_check_in_mail_fills_in_its_template()
    {
        var contact = new PersonListDto { FirstName = "Eva", LastName = "Host", EmailAddress = "host@localhost" };
        Get<MailSenderService>().SendCheckInMail(new Attendee { FirstName = "Tom", LastName = "Guest", CompanyName = "A&B" },
            new EditEventDto { Description = "Audit", StartDate = new DateTime(2025, 3, 4, 9, 0, 0) }, contact);

        var mail = TakeMail();
        Assert.Equal("host@localhost", mail.To.Mailboxes.Single().Address);
        Assert.Contains("Guten Tag Eva Host", mail.HtmlBody);
        // The & in the company name appears as &amp; in the HTML body, and the date is written as
        // 04.03.2025.
        Assert.Contains("<b>Tom Guest</b> (A&amp;B) hat sich zum Termin <b>Audit</b> am 04.03.2025 angemeldet", mail.HtmlBody);
    }

    /// <summary>
    /// A created event yields METHOD PUBLISH, STATUS CONFIRMED and one alarm. A cancelled event
    /// yields CANCEL, CANCELLED and no alarm.
    /// </summary>
    [Theory]
    [InlineData(EventStatus.Created, "PUBLISH", "CONFIRMED", 1)]
    [InlineData(EventStatus.Cancelled, "CANCEL", "CANCELLED", 0)]
    public async Task An_invitation_carries_the_event_in_its_calendar(EventStatus status, string method, string state, int alarms)
    {
        var host = Host();
        var ev = NewEvent(host);
        var guest = _db.Add(new Person { FirstName = "Tom", LastName = "Guest", EmailAddress = "guest@example.org" });

        await Get<InvitationService>().SendAttendeeInvitationAsync(new InviteDto
        {
            PersonId = guest.Id, Person = new PersonListDto(guest), EventId = ev.Id, Description = ev.Description, Comment = "Tor 2",
            StartDate = ev.StartDate, EndDate = ev.EndDate, Status = status, ExtUid = ev.ExtUid, Sequence = ev.IcsSequence,
            ContactPersonId = host.Id, Contact = new PersonListDto(host)
        });

        var mail = TakeMail();
        Assert.Equal("guest@example.org", mail.To.Mailboxes.Single().Address);
        Assert.Contains("von 04.03.2025 09:00 bis 04.03.2025 11:30", mail.HtmlBody);
        Assert.Contains(mail.Attachments, a => a.ContentDisposition.FileName == "invitation.pdf");
        // The calendar travels as a text/calendar body part, which Ical.Net parses.
        var calendar = Calendar.Load(mail.BodyParts.OfType<TextPart>().Single(p => p.ContentType.IsMimeType("text", "calendar")).Text)!;
        var entry = calendar.Events.Single();
        Assert.Equal(method, calendar.Method);
        Assert.Equal((state, 3, "audit-1", "Audit", "Tor 2"), (entry.Status, entry.Sequence, entry.Uid, entry.Summary, entry.Description));
        // The start carries Europe/Berlin as its TzId and keeps the event's clock times.
        Assert.Equal(("Europe/Berlin", ev.StartDate, ev.EndDate), (entry.DtStart!.TzId, entry.DtStart.Value, entry.DtEnd!.Value));
        Assert.Equal(("mailto:host@localhost", "Eva Host"), (entry.Organizer!.Value!.ToString(), entry.Organizer.CommonName));
        Assert.Equal(alarms, entry.Alarms.Count);
    }

    [Theory]
    [InlineData("host@localhost", true)]
    [InlineData("stranger@localhost", false)]
    public async Task An_ics_mail_from_a_host_becomes_an_event_with_its_attendees(string sender, bool imported)
    {
        var host = Host();
        NewEvent(host);
        // The message lists the host, one guest and the inbox address itself as attendees, yet
        // only the guest becomes an attendee.
        await Get<IcsService>().ParseMessage(IcsMail(sender, "host@localhost", "visit-42", "guest@example.org", "inbox@localhost"));

        await using var context = _db.Factory.CreateDbContext();
        var ev = await context.Events.Include(e => e.Attendees).SingleOrDefaultAsync(e => e.ExtUid == "visit-42");
        Assert.Equal(imported, ev != null);
        if (ev != null)
        {
            Assert.Equal(("Lieferantenbesuch", host.Id, EventSource.Ics), (ev.Description, ev.ContactPersonId, ev.Source));
            // DTSTART 20250310T080000Z is UTC, and the event stores local time. In a UTC+1 zone,
            // for example, 08:00 becomes 09:00.
            Assert.Equal(new DateTime(2025, 3, 10, 8, 0, 0, DateTimeKind.Utc).ToLocalTime(), ev.StartDate);
            Assert.Equal("guest@example.org", context.Persons.Single(p => p.Id == ev.Attendees.Single().PersonId).EmailAddress);
        }
        // Both cases end with a successful IcsJob: mail from a sender who is not a host imports
        // nothing but does not fail.
        Assert.Equal(JobStatus.Success, context.Jobs.Single(j => j.Type == JobType.IcsJob).Status);
    }

    /// <summary>A mail from <paramref name="sender"/> with a REQUEST from <paramref name="host"/> that lists the attendees.</summary>
    private static MimeMessage IcsMail(string sender, string host, string uid, params string[] attendees)
    {
        var message = new MimeMessage { Subject = "Besuch", From = { MailboxAddress.Parse(sender) } };
        // The ATTENDEE lines end in \n, so END:VEVENT follows straight after them. The raw string
        // drops the common indentation, and Replace turns every \n into the CRLF line endings that
        // iCalendar uses.
        message.Body = new Multipart("mixed") { new TextPart("plain") { Text = "Einladung" }, new TextPart("calendar") { Text = $"""
            BEGIN:VCALENDAR
            VERSION:2.0
            PRODID:test
            METHOD:REQUEST
            BEGIN:VEVENT
            UID:{uid}
            DTSTAMP:20250301T080000Z
            DTSTART:20250310T080000Z
            DTEND:20250310T100000Z
            SUMMARY:Lieferantenbesuch
            ORGANIZER;CN=Eva Host:mailto:{host}
            {string.Concat(attendees.Select(a => $"ATTENDEE;CN={a}:mailto:{a}\n"))}END:VEVENT
            END:VCALENDAR
            """.Replace("\n", "\r\n") } };
        return message;
    }

    [Fact]
    public async Task An_ics_mail_is_handled_with_the_inbox_address_saved_after_the_start()
    {
        // As the program joins it: the receiver's IcsService is made at start, the inbox address saved later.
        var app = TestApp.Shared;
        // The IcsService is resolved before the address changes, as the receiver's is at start-up.
        var ics = app.Services.CreateScope().ServiceProvider.GetRequiredService<IcsService>();
        // p is a unique prefix, so names in the shared database don't clash with other tests.
        var p = "ML" + Guid.NewGuid().ToString("N")[..8];
        var settings = app.Get<SettingsService>();
        var imap = settings.GetSettings<ImapSettings>();
        imap.Value.IcsMailAddress = p + "@localhost";
        settings.UpdateSettings(imap);
        app.Add(new Person { LastName = p, EmailAddress = p + "-host@localhost", CanHost = true });
        app.Add(new Client { Name = p, Locations = { new Location { Name = p, IsDefault = true } } });

        // The inbox address is listed as an attendee too and must be left out, leaving just the
        // two guests.
        await ics.ParseMessage(IcsMail(p + "-host@localhost", p + "-host@localhost", p, p + "-a@example.org", p + "-b@example.org", p + "@localhost"));

        await using var db = app.Db();
        Assert.Equal(new[] { p + "-a@example.org", p + "-b@example.org" },
            db.Attendees.Where(a => a.Event.ExtUid == p).Select(a => a.Person!.EmailAddress!).Order());
    }

    [Theory]
    [InlineData(true, JobStatus.Success)]
    [InlineData(false, JobStatus.Failed)]
    public async Task The_mail_queue_marks_sent_and_failed_mails(bool serverListens, JobStatus expected)
    {
        // Port 0 lets the system pick a free port, which is read back after Start. For the failing
        // case the listener is stopped, so connections to that port are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _smtp.SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        if (!serverListens) listener.Stop();
        // ServeSmtp starts accepting at once, so the server is ready before the worker sends.
        var received = serverListens ? ServeSmtp(listener) : Task.FromResult("");
        var worker = new MailJobBackgroundService(_services, Get<MailJobQueue>(), _services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<MailJobBackgroundService>>());
        await worker.StartAsync(default);

        _smtp.EvacuateMailAddress = "safety@localhost";
        Get<MailSenderService>().SendEvacuationMail(Path.Combine(AppHelpers.ServerTemplatesPath, "Evacuation_mail.tmpl"));

        Job? job = null;
        // Polls up to 100 times at 100 ms, about 10 s in all, until the job row exists and has
        // left Pending and Running. While no row exists, Status reads as null.
        for (var i = 0; i < 100 && job?.Status is null or JobStatus.Pending or JobStatus.Running; i++)
        {
            await Task.Delay(100);
            await using var context = _db.Factory.CreateDbContext();
            job = context.Jobs.SingleOrDefault(j => j.Type == JobType.MailJob);
        }
        await worker.StopAsync(default);
        listener.Stop();
        Assert.Equal(expected, job?.Status);
        // The subject shows that the evacuation mail really reached the server.
        if (serverListens) Assert.Contains("Subject: [SEV] Evakuierungsliste", await received);
    }

    /// <summary>Answers one SMTP session on the listener and returns the message it was given.</summary>
    private static async Task<string> ServeSmtp(TcpListener listener)
    {
        // Sends the 220 greeting and then reads one line at a time. Inside DATA, lines are
        // collected until a lone ".", which is answered 250. QUIT gets 221 and ends the session,
        // and every other command gets 250 ok.
        using var client = await listener.AcceptTcpClientAsync();
        var stream = client.GetStream();
        var reader = new StreamReader(stream);
        var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync("220 test");
        var data = new System.Text.StringBuilder();
        var inData = false;
        while (await reader.ReadLineAsync() is { } line)
        {
            if (inData && line != ".") data.AppendLine(line);
            else if (inData) { inData = false; await writer.WriteLineAsync("250 queued"); }
            else if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase)) { inData = true; await writer.WriteLineAsync("354 go on"); }
            else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase)) { await writer.WriteLineAsync("221 bye"); break; }
            else await writer.WriteLineAsync("250 ok");
        }
        return data.ToString();
    }
}
