/*
 * Runs the startup sequence that prepares the application before use. All services are resolved
 * from one DI scope that is created in the constructor and released in Dispose. InitState fixes
 * the order: license, template files, schema, seed data, field-definition cache, printers, stale
 * jobs, presence, devices, then cleanup of document files and orphaned badges. Later steps rely on
 * earlier ones; for example, the field definitions are read from the table only after seeding has
 * filled it. A failure is logged as critical and rethrown, except where a step ends the process
 * itself.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Services.Settings;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public sealed class StateInitializer : IDisposable
{
    private readonly ILogger _logger;
    private readonly IServiceScope _scope;

    /// <summary>
    /// The scope lives as long as this object, so scoped services such as ApplicationDbContext come
    /// from it for every step.
    /// </summary>
    public StateInitializer(ILogger<StateInitializer> logger, IServiceProvider serviceProvider)
    {
        _scope = serviceProvider.CreateScope();
        _logger = logger;
    }

    public async Task InitState(CancellationToken ct)
    {
        try
        {
            _logger.LogInformation("Starting State Initializer ...");
            InitLicense();
            CopyReportTemplates();
            await InitDatabase(ct);
            await SeedBaseData(ct);
            InitFieldDefinitions();
            await InitPrinters(ct);
            await InitJobs(ct);
            await InitPresence(ct);
            await InitDevices(ct);
            await CleanupDocuments(ct);
            await RemoveOrphanedBadges(ct);
        }
        catch (Exception e)
        {
            // Logs and rethrows, so the host still sees the failure.
            _logger.LogError(e, "Critical failure while initializing the application.");
            throw;
        }
    }

    /// <summary>
    /// Copies the templates shipped beside the program (Templates/) to the data folder: reports to Files/Reports/, mail
    /// templates to Templates/, where the services load them; files already there, edited or uploaded, stay.
    /// </summary>
    public static void CopyReportTemplates()
    {
        var source = Path.Combine(AppContext.BaseDirectory, "Templates");
        if (!Directory.Exists(source)) return;
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // Mail templates are copied by file name only, so any subfolders under Mail are
            // flattened into one folder.
            var relative = Path.GetRelativePath(source, file);
            // Mail templates go where the mail sender loads them, the rest beside the other reports.
            var target = relative.StartsWith("Mail")
                ? Path.Combine(AppHelpers.ServerTemplatesPath, Path.GetFileName(file))
                : Path.Combine(AppHelpers.GetDataPath(false), "Files", "Reports", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // Existing targets are never overwritten.
            if (!File.Exists(target)) File.Copy(file, target);
        }
    }

    private async Task InitDevices(CancellationToken token)
    {
        _logger.LogInformation("Init devices started ...");
        await _scope.ServiceProvider.GetRequiredService<DeviceService>().InitStateAsync(token);
        _logger.LogInformation("Init devices finished.");
    }

    private async Task InitDatabase(CancellationToken token)
    {
        // Apply migration to database
        _logger.LogInformation("Database migration started ...");
        var database = _scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database;
        // The migrations are SQL Server's; an SQLite file gets the model's schema directly.
        if (database.IsSqlite())
            await database.EnsureCreatedAsync(token);
        else
            await database.MigrateAsync(token);
        _logger.LogInformation("Database migration finished.");
    }

    private async Task SeedBaseData(CancellationToken token)
    {
        _logger.LogInformation("Database seeding started ...");
        var seedService = _scope.ServiceProvider.GetRequiredService<SeedService>();
        await seedService.SeedBaseData(token);
        // Seed calls run after SeedBaseData so base rows exist before dependent seed data.
        seedService.Seed(PrintLayout.GetSeedData);
        seedService.Seed(Language.GetSeedData);
        seedService.Seed(AttendeeType.GetSeedData);
        seedService.Seed(GetFreeFieldData);
        await seedService.UpdateSoundexFieldsAsync(token);
        await seedService.UpdateLanguageDefinitions(token);
        _logger.LogInformation("Database seeding finished.");
        return;

        // Seeds Field Definitions (FreeFields not yet defined)
        IEnumerable<FieldDefinition> GetFreeFieldData()
        {
            // Candidate properties come from Company, Person and Event only; each readable and
            // writable int or string property becomes one field definition.
            Type[] fieldOwnerTypes = [typeof(Company), typeof(Person), typeof(Event)];
            Type[] referenceTypes = [typeof(int), typeof(string)];
            List<FieldDefinition> result = [];

            foreach (var type in fieldOwnerTypes)
            foreach (var property in type.GetProperties())
            {
                // Keys and foreign keys are skipped, as are other property types such as DateTime
                // or bool.
                if (!property.CanRead || !property.CanWrite
                                      || !referenceTypes.Contains(property.PropertyType)
                                      || Attribute.IsDefined(property, typeof(ForeignKeyAttribute))
                                      || Attribute.IsDefined(property, typeof(KeyAttribute)))
                    continue;

                var identifier = property.Name;
                var isFreeField = property.Name.StartsWith("FreeField");
                if (isFreeField)
                {
                    // "FreeField" is nine characters, so the suffix is the number: FreeField3
                    // gives "03" and FreeField12 gives "12". A suffix that does not parse yields 0
                    // and the identifier "00".
                    int.TryParse(identifier[9..], out var i);
                    identifier = $"{i:d2}";
                }
                var isRequired = Attribute.IsDefined(property, typeof(RequiredAttribute));
                // Falls back to the property name when no display name is found.
                var name = property.Name.GetDisplayName(type) ?? property.Name;


                FieldTarget fieldTarget;
                if (type == typeof(Person)) fieldTarget = FieldTarget.Person;
                else if (type == typeof(Company)) fieldTarget = FieldTarget.Company;
                else if (type == typeof(Event)) fieldTarget = FieldTarget.Event;
                else throw new InvalidDataException();

                result.Add(CreateDefinition(identifier, name, isRequired, isFreeField, fieldTarget));
            }

            return result;
        }

        FieldDefinition CreateDefinition(string identifier, string name, bool isRequired, bool isFreeField,
            FieldTarget fieldTarget)
        {
            // Free fields start inactive with type Text; ordinary properties start active with
            // type Internal. The three branches differ only in their entity class and target.
            FieldDefinition fd =
                fieldTarget switch
                {
#pragma warning disable CS0618
                    FieldTarget.Person => new PersonFreeField
                    {
                        Identifier = identifier,
                        Name = name,
                        IsActive = !isFreeField,
                        IsRequired = isRequired,
                        IsFreeField = isFreeField,
                        Type = isFreeField ? FieldType.Text : FieldType.Internal,
                        FieldTarget = FieldTarget.Person
                    },
                    FieldTarget.Company => new CompanyFreeField
                    {
                        Identifier = identifier,
                        Name = name,
                        IsActive = !isFreeField,
                        IsRequired = isRequired,
                        IsFreeField = isFreeField,
                        Type = isFreeField ? FieldType.Text : FieldType.Internal,
                        FieldTarget = FieldTarget.Company
                    },
                    FieldTarget.Event => new EventFreeField
                    {
                        Identifier = identifier,
                        Name = name,
                        IsActive = !isFreeField,
                        IsRequired = isRequired,
                        IsFreeField = isFreeField,
                        Type = isFreeField ? FieldType.Text : FieldType.Internal,
                        FieldTarget = FieldTarget.Event
                    },
#pragma warning restore CS0618
                    _ => throw new ArgumentOutOfRangeException(nameof(fieldTarget), fieldTarget, null)
                };
            return fd;
        }
    }

    private void InitFieldDefinitions()
    {
        _logger.LogInformation("Init Field Definitions started ...");
        var context = _scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        var stateProvider = _scope.ServiceProvider.GetRequiredService<FieldDefinitionStateProvider>();
        // Each stored definition is mapped to EditFieldDto and loaded into the state provider's
        // cache.
        foreach (var freeField in context.FieldDefinition.ProjectToType<EditFieldDto>())
            stateProvider.UpdateDefinition(freeField);
        _logger.LogInformation("Init Field Definitions finished.");
    }

    private async Task InitJobs(CancellationToken token)
    {
        _logger.LogInformation("Init Job Status started ...");
        var jobService = _scope.ServiceProvider.GetRequiredService<JobService>();
        var jobs = await jobService.GetAllUnfinishedJobs(token);
        // Unfinished jobs are left over from a previous run. All of them except print jobs are
        // marked Failed and logged with their previous status.
        foreach (var job in  jobs)
        {
            // Printer job still need to be processed eventually -> don't set to error
            if (job.Type is JobType.PrintJob) continue; 
            
            var oldState = job.Status;
            // The local copy is updated only so the object matches; the stored status is written
            // by UpdateJobAsync.
            job.Status = JobStatus.Failed;

            await jobService.UpdateJobAsync(job.Id, JobStatus.Failed, string.Empty, token);
            _logger.LogWarning( 
                $"Job Status for Job {{Id: {job.Id}, Type: {job.Type}}} set to '{JobStatus.Failed}', was '{oldState}'.");
        }
        _logger.LogInformation("Init Job Status finished.");
    }

    private async Task InitPresence(CancellationToken token)
    {
        _logger.LogInformation("Init Present Persons started ...");

        var presenceService = _scope.ServiceProvider.GetRequiredService<PresenceService>();
        await presenceService.InitState();
        _logger.LogInformation("Init Present Persons finished.");
    }

    private async Task InitPrinters(CancellationToken token)
    {
        _logger.LogInformation("Init printers started ...");
        var printerService = _scope.ServiceProvider.GetRequiredService<PrinterService>();
        var settingsService = _scope.ServiceProvider.GetRequiredService<SettingsService>();

        // Printers are registered first. A default badge printer id below 1 counts as unset and is
        // then filled from the system default and saved.
        await printerService.AddPrintersAsync(token);

        var settings = settingsService.GetSettings<SystemSettings>();
        if (settings.Value.DefaultBadgePrinterId < 1)
        {
            settings.Value.DefaultBadgePrinterId = await printerService.GetSystemDefaultPrinterId(token);
            settingsService.UpdateSettings(settings);
        }

        _logger.LogInformation("Init printers finished.");
    }

    private void InitLicense()
    {
        _logger.LogInformation("Init license started ...");
        var licenseService = _scope.ServiceProvider.GetRequiredService<LicenseService>();
        try
        {
            licenseService.UpdateDeviceId();
            licenseService.UpdateLicense();
        }
        catch (ArgumentNullException e)
        {
            _logger.LogCritical(e.Message);
            Environment.Exit(200);
        }
        _logger.LogInformation("Init license finished.");
    }

    private async Task RemoveOrphanedBadges(CancellationToken token)
    {
        _logger.LogInformation("Remove Orphaned Badges started ...");
        var badgeService = _scope.ServiceProvider.GetRequiredService<BadgeService>();
        try
        {
            await badgeService.DeleteOrphanedBadges(token);
        }
        catch (Exception e)
        {
            _logger.LogCritical(e.Message);
            Environment.Exit(200);
        }
        _logger.LogInformation("Remove Orphaned Badges finished.");
    }

    private async Task CleanupDocuments(CancellationToken token)
    {
        _logger.LogInformation("CleanUp document files started ...");
        var context = _scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        
        var baseDir = DocumentService.DocumentsDir;

        // 1. Cleanup Document files
        var files = Directory.GetFiles(baseDir);
        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            var dbExists = await context.DocumentFiles.AnyAsync(p => p.FileName == fileName, token);
            if (!dbExists)
            {
                File.Delete(file);
            }
        }
        
        // 2. Cleanup  unused directories
        var subDirs = Directory.GetDirectories(baseDir);
        foreach (var dir in subDirs)
        {
            var dirName = Path.GetFileName(dir);
            // The "Signed" folder is always kept.
            if (dirName == "Signed") continue;
            
            // Only folders whose names parse to a positive id are checked. "42" without a
            // DocumentFiles row with Id 42 is deleted with all its contents, while "abc" parses to
            // 0 and is kept.
            int.TryParse(dirName, out var fileId);
            if (fileId > 0)
            {
                var dbExists = await context.DocumentFiles.AnyAsync(p => p.Id == fileId, token);
                if (!dbExists)
                {
                    Directory.Delete(dir, true);
                }
            }
        }
        
        _logger.LogInformation("CleanUp document files finished.");
    }


    /// <summary>
    /// Disposing the scope also disposes the scoped services resolved from it.
    /// </summary>
    public void Dispose()
    {
        _scope.Dispose();
    }
}
