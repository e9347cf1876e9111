using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Services.MailSender;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using SyveTor.Tests.Data;

namespace SyveTor.Tests.Reports;

/// <summary>The reports, PDFs and badge printing through the services, on SQLite, with the shipped templates copied to the data folder.</summary>
public class ReportTests : IDisposable
{
    /// <summary>
    /// Printed badges are looked for under this folder, in printed/Badge Printer.
    /// </summary>
    private static readonly string Root = TestEnvironment.Root;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own SQLite database, which
    /// Dispose removes.
    /// </summary>
    private readonly SqliteDb _db = new();
    private readonly ServiceProvider _services;

    static ReportTests()
    {
        // The shipped report templates are copied once for the class, before any test asks for one
        // by file name.
        StateInitializer.CopyReportTemplates();
    }

    public ReportTests()
    {
        // The services take this test's database from the DefaultConnection string.
        var config = new ConfigurationBuilder().AddInMemoryCollection([new("ConnectionStrings:DefaultConnection", _db.Config.DefaultConnection)]).Build();
        // Scoped services get their own context from the same factory, so they see what _db.Add
        // wrote.
        _services = new ServiceCollection().AddLogging()
            .AddSingleton<IConfiguration>(config).AddSingleton<IDbContextFactory<ApplicationDbContext>>(_db.Factory)
            .AddScoped(_ => _db.Factory.CreateDbContext()).AddSingleton<AuthenticationStateProvider, NoUser>()
            .AddSingleton(new Settings<SystemSettings>(new SystemSettings(), SettingsScope.Base))
            .AddSingleton(new Settings<AccessSettings>(new AccessSettings(), SettingsScope.Access))
            .AddSingleton(new Settings<SmtpSettings>(new SmtpSettings(), SettingsScope.Base))
            .AddSingleton<PresenceStateProvider>().AddSingleton<PersonControlStateProvider>().AddSingleton<AccessExportStateProvider>()
            .AddSingleton<PrintJobQueue>().AddSingleton<MailJobQueue>()
            .AddScoped<ReportService>().AddScoped<PrintLayoutService>().AddScoped<JobService>().AddScoped<PrinterService>()
            .AddScoped<AttendeeService>().AddScoped<ActivityLogService>().AddScoped<LocationService>()
            .AddScoped<MailSenderService>().AddScoped<PresenceService>()
            .BuildServiceProvider();
    }

    public void Dispose()
    {
        _services.Dispose();
        _db.Dispose();
    }

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    [Fact]
    public void The_person_bookings_report_lists_the_persons_bookings()
    {
        var person = _db.Add(new Person { FirstName = "Ann", LastName = "Berg" });
        var other = _db.Add(new Person { FirstName = "Bob", LastName = "Lind" });
        _db.Add(new ActivityEntry { PersonId = person.Id, Action = Activity.CheckIn, DateTime = new DateTime(2024, 3, 4, 8, 15, 0), CompanyName = "Acme" });
        _db.Add(new ActivityEntry { PersonId = person.Id, Action = Activity.CheckOut, DateTime = new DateTime(2024, 3, 4, 17, 40, 0), CompanyName = "Acme" });
        _db.Add(new ActivityEntry { PersonId = other.Id, Action = Activity.CheckIn, DateTime = new DateTime(2024, 3, 4, 9, 0, 0), CompanyName = "Other Ltd" });

        // The range covers March. The other person's check-in on the same day must stay out of the
        // list.
        var url = Get<ReportService>().SaveReport("default_personbookings.frx",
            [new ReportParam("ID", person.Id), new ReportParam("From", new DateTime(2024, 3, 1)), new ReportParam("To", new DateTime(2024, 3, 31))], ReportType.Internal);

        var text = Pdf.Text(Path.Combine(AppHelpers.ServerTempPath, Path.GetFileName(url)));
        // The template writes a check-in as "Eingang" and a check-out as "Ausgang", with two
        // spaces after the time.
        Assert.Contains("2024-03-04 08:15:00  Eingang", text);
        Assert.Contains("2024-03-04 17:40:00  Ausgang", text);
        Assert.DoesNotContain("Other Ltd", text);
    }

    [Fact]
    public async Task The_evacuation_list_holds_the_present_persons_only()
    {
        _db.Add(new Person { FirstName = "Ann", LastName = "Present", Status = PresenceState.Present });
        _db.Add(new Person { FirstName = "Bob", LastName = "Absent", Status = PresenceState.Absent });
        var presence = Get<PresenceService>();
        // InitState must run before the report, which is made from the state it loads.
        await presence.InitState();

        // Here the template is named without ".frx", unlike with SaveReport.
        var url = await presence.GenerateReport("default_evacuation_list", false);

        var text = Pdf.Text(Path.Combine(AppHelpers.ServerTempPath, Path.GetFileName(url)));
        Assert.Contains("Present, Ann", text);
        Assert.DoesNotContain("Absent", text);
    }

    [Fact]
    public void The_invitation_shows_the_invitee_the_event_its_time_and_the_invitation_code()
    {
        var ev = _db.Add(new Event
        {
            Description = "Audit", StartDate = new DateTime(2025, 3, 4, 9, 0, 0), EndDate = new DateTime(2025, 3, 4, 11, 30, 0), ContactPerson = new Person { LastName = "Host" },
            AttendeeType = new AttendeeType { Name = "Guest", DefaultLayout = new PrintLayout { Name = "Badge", FileName = "default_badge.frx" } },
            LocationId = _db.Add(new Client { Name = "Site", Locations = { new Location { Name = "Main" } } }).Locations.Single().Id
        });
        var guest = _db.Add(new Person { FirstName = "Tom", LastName = "Guest" });
        var invite = _db.Add(new Invitation { InvitationCode = Invitation.GenerateInvitationCode(), PersonId = guest.Id, EventId = ev.Id });
        // GenerateInvitation returns a stream, so it is written to a file for Pdf.Text.
        var file = Path.Combine(Root, $"invitation{invite.Id}.pdf");
        using (var pdf = Get<ReportService>().GenerateInvitation(invite.Id))
            File.WriteAllBytes(file, pdf.ToArray());

        var text = Pdf.Text(file);
        Assert.All(new[] { "Tom Guest", "Audit", "2025-03-04 09:00:00", "2025-03-04 11:30:00", invite.InvitationCode! }, s => Assert.Contains(s, text));
    }

    [Theory]
    [InlineData("default_badge.frx", JobStatus.Success)]
    [InlineData("missing_badge.frx", JobStatus.Failed)]
    public async Task A_badge_print_job_prints_the_persons_name(string layout, JobStatus expected)
    {
        // The last name is the layout's file name without ".frx", so each case prints a different
        // name. The missing layout has to fail the job.
        var badge = _db.Add(new Badge { Person = new Person { FirstName = "Cleo", LastName = Path.GetFileNameWithoutExtension(layout) }, PrintLayout = new PrintLayout { Name = "Badge", FileName = layout } });
        // The printers must be registered before the default one can be looked up.
        await Get<PrinterService>().AddPrintersAsync();
        var printerId = await Get<PrinterService>().GetSystemDefaultPrinterId();
        var worker = new PrintJobBackgroundService(_services, Get<PrintJobQueue>(), Get<Microsoft.Extensions.Logging.ILogger<PrintJobBackgroundService>>());
        await worker.StartAsync(default);

        var jobId = await Get<JobService>().AddBadgeJob(badge.Id, printerId);
        Job job;
        var waited = 0;
        // The job is polled up to 100 times, 100 ms apart (about 10 s), while it is pending or
        // running. The job is read before the counter is tested, so it always holds the last
        // status.
        await using (var context = _db.Factory.CreateDbContext())
            while ((job = await context.Jobs.AsNoTracking().SingleAsync(j => j.Id == jobId)).Status is JobStatus.Pending or JobStatus.Running && waited++ < 100)
                await Task.Delay(100);
        await worker.StopAsync(default);

        Assert.Equal(expected, job.Status);
        var printed = Directory.GetFiles(Path.Combine(Root, "printed", "Badge Printer")).Select(Pdf.Text);
        // The printed folder may hold files from other cases, so only this case's name decides: a
        // successful job must have printed it, and a failed one must not.
        Assert.Equal(expected == JobStatus.Success, printed.Any(t => t.Contains(badge.Person!.FullName)));
    }

    [Fact]
    public async Task A_report_without_its_template_fails_with_a_service_exception()
    {
        var reports = Assert.Throws<ServiceException>(() => Get<ReportService>().SaveReport("missing.frx", []));
        var presence = await Assert.ThrowsAsync<ServiceException>(() => Get<PresenceService>().GenerateReport("missing", false));
        // Both services report a missing template with a message starting "Reportfile ".
        Assert.All(new[] { reports, presence }, e => Assert.StartsWith("Reportfile ", e.Message));
    }

    private sealed class NoUser : AuthenticationStateProvider
    {
        /// <summary>
        /// An empty principal has no identity, so the services see an unauthenticated user.
        /// </summary>
        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(new()));
    }
}
