using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SyveTor.Data;
using SyveTor.SALTOPlugin;
using SyveTor.Services;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Stubs;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Access;

/// <summary>The access-control import and the export of permissions, through the program's services, against the server stand-in.</summary>
public class AccessTests : IDisposable
{
    /// <summary>
    /// Each test instance takes the next number, so rows this test puts in the shared database
    /// carry a prefix no other test uses.
    /// </summary>
    private static int _run;
    private readonly string _prefix = $"T{Interlocked.Increment(ref _run)}_";
    private string Visitor => "BES_" + _prefix;
    private readonly SaltoServer _server = new() { PageSize = 2 };
    private readonly IServiceProvider _services = TestApp.Shared.Services;

    public AccessTests()
    {
        // The settings are written after Start, because they take the port the server reports.
        _server.Start(0);
        using var scope = _services.CreateScope();
        scope.ServiceProvider.GetRequiredService<SettingsService>().UpdateSettings(new Settings<AccessSettings>(
            new AccessSettings { ExportActive = true, SaltoPort = _server.Port, }, SettingsScope.Access));
    }

    public void Dispose() => _server.Stop();

    private static ApplicationDbContext Context() => TestApp.Shared.Db();

    /// <summary>The plug-in's client refuses without a licence; only this test's own call puts it past its check.</summary>
    private static SaltoPlugin Licensed(SaltoPlugin plugin)
    {
        // Private fields are reached by name. If one is renamed, GetField gives null and the
        // null-forgiving access throws here.
        var salto = typeof(SaltoPlugin).GetField("_salto", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(plugin)!;
        salto.GetType().GetField("m_IsLicensed", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(salto, true);
        return plugin;
    }

    private class Import(IServiceProvider services) : AccessImportHostedService(services, NullLogger<AccessImportHostedService>.Instance)
    {
        protected override SaltoPlugin CreatePlugin(AccessSettings settings) => Licensed(base.CreatePlugin(settings));
    }

    private class Export(IServiceProvider services) : AccessExportBackgroundService(services,
        services.GetRequiredService<AccessExportStateProvider>(), NullLogger<AccessExportBackgroundService>.Instance)
    {
        protected override SaltoPlugin CreatePlugin(AccessSettings settings) => Licensed(base.CreatePlugin(settings));
    }

    private static async Task WaitWhileRunning(HostedServiceStateProviderBase state)
    {
        // Waits at most 500 × 20 ms = 10 s and then returns even if the job still runs. The job
        // assertions that follow then fail instead of hanging.
        for (var i = 0; state.IsRunning && i < 500; i++)
            await Task.Delay(20);
    }

    /// <summary>Starts an import as the settings page does and returns the persons and badges afterwards.</summary>
    private async Task<(List<Person> Persons, List<Badge> Badges)> RunImport()
    {
        // The import service is disposed once the run is over. A second RunImport builds a fresh
        // one.
        using (var import = new Import(_services))
        {
            await import.StartAsync(default);
            var state = _services.GetRequiredService<AccessImportStateProvider>();
            state.Start();
            await WaitWhileRunning(state);
        }
        await using var context = Context();
        // The newest AccessImport job, by Id, is taken as this run's job.
        var job = await context.Jobs.OrderBy(j => j.Id).LastAsync(j => j.Type == JobType.AccessImport);
        Assert.Equal((JobStatus.Success, "Salto Import durchgeführt."), (job.Status, job.Information));
        // IgnoreQueryFilters keeps soft-deleted persons in the list, so a retired person can still
        // be checked through IsDeleted.
        return (await context.Persons.IgnoreQueryFilters().Where(p => p.ExternalPersonRef!.StartsWith(_prefix)).OrderBy(p => p.ExternalPersonRef).ToListAsync(),
            await context.Badges.Where(b => b.ExternalPersonRef!.StartsWith(_prefix)).OrderBy(b => b.ExternalBadgeRef).ToListAsync());
    }

    /// <summary>Moves the last import back a day, as if the next import ran the day after.</summary>
    private void AgeImport()
    {
        using var context = Context();
        // Moves every person, not only this test's. ExecuteUpdate writes straight to the database
        // without loading entities.
        context.Persons.ExecuteUpdate(s => s.SetProperty(p => p.ImportDate, DateTime.Now.AddDays(-1)));
    }

    [Fact]
    public async Task Import_creates_persons_with_badges_and_a_second_import_updates_them()
    {
        for (var i = 1; i <= 3; i++)
            _server.AddUser(_prefix + i, "First" + i, "Last" + i, _prefix + "R" + i);

        var (persons, badges) = await RunImport();
        Assert.Equal(new[] { "1 First1 Last1", "2 First2 Last2", "3 First3 Last3" },
            persons.Select(p => $"{p.ExternalPersonRef![_prefix.Length..]} {p.FirstName} {p.LastName}"));
        // Each person gets exactly one active badge, bound by PersonId and by the same
        // ExternalPersonRef.
        Assert.Equal(persons.Select(p => (p.ExternalPersonRef, (int?)p.Id, true)), badges.Select(b => (b.ExternalPersonRef, b.PersonId, b.IsActive)));

        AgeImport();
        // Person 2 comes back under new names with badge R9 in place of R2.
        _server.AddUser(_prefix + 2, "Bea", "Cole", _prefix + "R9");
        (persons, badges) = await RunImport();
        Assert.Equal(new[] { "1 First1 Last1", "2 Bea Cole", "3 First3 Last3" },
            persons.Select(p => $"{p.ExternalPersonRef![_prefix.Length..]} {p.FirstName} {p.LastName}"));
        // The prefix is cut off: R2 has left the badge list and R9 has joined it.
        Assert.Equal(new[] { "R1", "R3", "R9" }, badges.Select(b => b.ExternalBadgeRef![_prefix.Length..]));
        Assert.DoesNotContain(persons, p => p.IsDeleted);
    }

    [Fact]
    public async Task Import_retires_a_person_the_server_no_longer_lists()
    {
        _server.AddUser(_prefix + 1, "Ann", "Berg", _prefix + "R1");
        _server.AddUser(_prefix + 2, "Bea", "Cole", _prefix + "R2");
        await RunImport();
        AgeImport();
        lock (_server.Users)
            _server.Users.Remove(_prefix + 2);

        var (persons, _) = await RunImport();
        // The person the server dropped stays in the database and is only marked deleted.
        Assert.Equal(new[] { (_prefix + 1, false), (_prefix + 2, true) }, persons.Select(p => (p.ExternalPersonRef, p.IsDeleted)));
    }

    /// <summary>A visitor badge known to the server, and an attendee of an event that grants zone Z1.</summary>
    private Attendee NewAttendeeAndBadge()
    {
        // Visitor badges carry the "BES_" person ref with empty names.
        _server.AddUser(Visitor, "", "", _prefix + "V1");
        TestApp.Shared.Add(new Badge { ExternalBadgeRef = _prefix + "V1", ExternalPersonRef = Visitor, IsReusable = true, PrintLayoutId = 1 });
        var location = TestApp.Shared.Add(new Client { Name = _prefix, Locations = { new Location { Name = "Main" } } }).Locations.Single();
        var type = TestApp.Shared.Add(new AttendeeType { Name = _prefix, DefaultLayoutId = 1 });
        var contact = TestApp.Shared.Add(new Person { FirstName = "Carl", LastName = "Host" });
        var visit = TestApp.Shared.Add(new Event { Description = "Visit", StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1),
            ContactPersonId = contact.Id, AttendeeTypeId = type.Id, LocationId = location.Id,
            Accesses = { new SyveTor.Shared.Entities.Access { Name = _prefix, RefNo = _prefix + "Z1", Flag = "Zone", LocationId = location.Id } } });
        return TestApp.Shared.Add(new Attendee { EventId = visit.Id, AttendeeTypeId = type.Id, FirstName = "Ann", LastName = "Berg" });
    }

    private async Task<(JobStatus, string?)> RunExport(Func<BadgeService, Task> action)
    {
        using var scope = _services.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<BadgeService>());
        await WaitWhileRunning(_services.GetRequiredService<AccessExportStateProvider>());
        await using var context = Context();
        var job = await context.Jobs.OrderBy(j => j.Id).LastAsync(j => j.Type == JobType.AccessExport);
        return (job.Status, job.Information);
    }

    [Fact]
    public async Task Assigning_a_badge_exports_the_permission_and_revoking_removes_it()
    {
        var attendee = NewAttendeeAndBadge();
        using var export = new Export(_services);
        await export.StartAsync(default);

        Assert.Equal((JobStatus.Success, $"Zutritt für 1 Ausweis(e) exportiert (Attendee {attendee.Id})"),
            await RunExport(b => b.AssignBadgeAsync(attendee.Id, _prefix + "V1")));
        Assert.Equal(new[] { $"zones/{_prefix}Z1" }, _server.Rights(Visitor));

        Assert.Equal((JobStatus.Success, $"Zutritt entzogen ({Visitor})"), await RunExport(b => b.RevokeBadgeByAttendeeId(attendee.Id, false)));
        Assert.Empty(_server.Rights(Visitor));
        await export.StopAsync(default);
    }

    [Fact]
    public async Task With_the_server_down_the_export_job_fails_with_the_error()
    {
        var attendee = NewAttendeeAndBadge();
        using var export = new Export(_services);
        await export.StartAsync(default);
        // The server stops after the export service has started, so only the export's connection
        // fails.
        _server.Stop();

        var (status, info) = await RunExport(b => b.AssignBadgeAsync(attendee.Id, _prefix + "V1"));
        Assert.Equal(JobStatus.Failed, status);
        Assert.StartsWith("Socket Error Connecting...", info);
        // The state provider's LastError holds the same text as the job's information.
        Assert.Equal(info, _services.GetRequiredService<AccessExportStateProvider>().LastError);
        await export.StopAsync(default);
    }
}
