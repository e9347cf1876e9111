/*
 * Creates job records of several kinds (badge print, access export, mail, calendar, access import
 * and clean-up) and passes some of them on to other components. Each Add method that gets past its
 * checks builds a Job, saves it through the job repository and returns the job's Id. Most of them
 * log a positive save result as success. Badge print jobs are also pushed onto the in-memory print
 * queue and update the linked attendee. Access export jobs are skipped when export is switched off
 * or an equal job is still pending, and a saved one signals the export state provider.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class JobService
{
    private readonly ILogger<JobService> _logger;
    private readonly AccessExportStateProvider _accessExportState;
    private readonly ActivityLogService _activityLogService;
    private readonly AttendeeService _attendeeService;
    private readonly BadgeRepository _badgeRepository;
    private readonly PrinterService _printerService;
    private readonly PrintJobQueue _printJobQueue;
    private readonly JobRepository _repository;
    private readonly Settings<SystemSettings> _systemSettings;
    private readonly Settings<AccessSettings> _accessSettings;

    /// <summary>
    /// Repositories are built here from the context factory, while the other services come from the
    /// provider; GetRequiredService throws if one of them is not registered.
    /// </summary>
    public JobService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory, Settings<SystemSettings> systemSettings, Settings<AccessSettings> accessSettings, ILogger<JobService> logger)
    {
        _systemSettings = systemSettings;
        _accessSettings = accessSettings;
        _logger = logger;
        _repository = new JobRepository(contextFactory);
        _badgeRepository = new BadgeRepository(contextFactory);
        _printerService = serviceProvider.GetRequiredService<PrinterService>();
        _attendeeService = serviceProvider.GetRequiredService<AttendeeService>();
        _activityLogService = serviceProvider.GetRequiredService<ActivityLogService>();
        _printJobQueue = serviceProvider.GetRequiredService<PrintJobQueue>();
        _accessExportState = serviceProvider.GetRequiredService<AccessExportStateProvider>();
    }

    public Task UpdateJobAsync(int jobId, JobStatus status, string message, CancellationToken ct = default)
    {
        return _repository.UpdateJobAsync(jobId, status, message, ct);
    }

    public Task<List<Job>> GetAllOpenJobs(JobType jobType, CancellationToken ct = default)
    {
        return _repository.GetAllOpenJobs(jobType, ct);
    }

    public Task<Job?> GetNextOpenJob(JobType jobType, CancellationToken ct = default)
    {
        return _repository.GetNextOpenJob(jobType, ct);
    }

    public Task<List<Job>> GetAllUnfinishedJobs(CancellationToken ct = default)
    {
        return _repository.GetAllUnfinishedJobs(ct);
    }

    /// <summary>
    /// Fills in a layout and a printer when the caller passes 0, stores a print job for the badge
    /// and queues it. When the badge belongs to an attendee, it also marks that attendee as printed
    /// and registered and logs the activity. The Id is returned even when the save failed.
    /// </summary>
    public async Task<int> AddBadgeJob(int badgeId, int printerId, int layoutId = 0, ClaimsPrincipal? identity = null, CancellationToken ct = default)
    {
        var badge = await _badgeRepository.GetBadgeAsync(badgeId, false, ct);
        // A badge without an attendee maps to 0, and 0 later skips the attendee updates.
        var attendeeId = badge.AttendeeId ?? 0;
        // A missing caller or caller name is logged under the fixed German label for unknown
        // users.
        var identityName = identity?.Identity?.Name ?? "Unbekannt";

        // 0 means no layout was chosen, so the badge's own layout is looked up; an explicit layout
        // always wins.
        if (layoutId == 0)
        {
            layoutId = await _badgeRepository.GetBadgeLayoutAsync(badgeId, ct);
        }

        // Example: AddBadgeJob(5, 0) prints on the printer set as the default badge printer in the
        // system settings.
        if (printerId == 0)
        {
            printerId = _systemSettings.Value.DefaultBadgePrinterId;
        }

        // The job stores the printer by name in EntityTarget and the layout Id in TargetId.
        var printerName = await _printerService.GetPrinterNameAsync(printerId, ct);

        var job = new Job
        {
            Type = JobType.PrintJob,
            EntitySource = "Badge",
            SourceId = badgeId,
            Status = JobStatus.Pending,
            TargetId = layoutId,
            EntityTarget = printerName
        };

        // The job is saved before it is queued, so the queued PrintJobDto is built from the stored
        // job.
        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Report Job for Badge (ID: {BadgeId})", badgeId);
            var badgeJob = new PrintJobDto(job);
            _printJobQueue.QueueBackgroundWorkItem(badgeJob);

            if (attendeeId > 0)
            {
                // SetPrintStatus is called without await, unlike the two calls after it.
                _attendeeService.SetPrintStatus(attendeeId, true);
                await _attendeeService.SetRegisteredStatus(attendeeId);
                await _activityLogService.AddBadgeEntryAsync(badgeId, Activity.BadgePrinted, identityName, string.Empty, ct);
            }
        }
        else
        {
            _logger.LogError("Failed queuing Report Job for Badge (ID: {BadgeId})", badgeId);
        }

        return job.Id;
    }
    
    /// <summary>
    /// Returns 0 when nothing was queued, either because export is switched off or because an
    /// export job for this attendee is still pending. The duplicate check matches the Id together
    /// with the source "Attendee", so the same number used as an event or badge Id is not a
    /// duplicate.
    /// </summary>
    public async Task<int> AddAccessExportJob(int attendeeId, CancellationToken ct = default)
    {
        if (!IsAccessExportActive())
        {
            return 0;
        }

        if (await _repository.AnyPending(attendeeId, "Attendee", JobType.AccessExport, ct))
        {
            _logger.LogWarning("Cannot queue duplicate Access Export Job for Attendee (ID: {AttendeeId})", attendeeId);
            return 0;
        }

        var job = new Job
        {
            Type = JobType.AccessExport,
            EntitySource = "Attendee",
            SourceId = attendeeId,
            Status = JobStatus.Pending
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Access Export Job for Attendee (ID: {AttendeeId})", attendeeId);
            // Only a saved job starts the export state, so a failed save leaves it untouched.
            _accessExportState.Start();
        }
        else
        {
            _logger.LogError("Failed queuing Access Export Job for Attendee (ID: {AttendeeId})", attendeeId);
        }

        return job.Id;
    }
    
    /// <summary>
    /// The status defaults to Pending but the caller can set it; the subject goes into Information,
    /// and no source or target is set.
    /// </summary>
    public async Task<int> AddMailJob(string subject, JobStatus status = JobStatus.Pending, CancellationToken ct = default)
    {
        var job = new Job
        {
            Type = JobType.MailJob,
            Status = status,
            Information = subject
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Mail Job");
        }
        else
        {
            _logger.LogError("Failed queuing Mail Job");
        }

        return job.Id;
    }

    /// <summary>
    /// Unlike the other Add methods, this one neither checks nor logs the save result. Example:
    /// subject "Agenda" and sender "Desk" give Information "Subject: 'Agenda', From: 'Desk'".
    /// </summary>
    public async Task<int> AddIcsJob(string subject, string sender, CancellationToken ct = default)
    {
        var job = new Job
        {
            Type = JobType.IcsJob,
            Status = JobStatus.Pending,
            Information = $"Subject: '{subject}', From: '{sender}'"
        };

        await _repository.SaveJobAsync(job, ct);
        return job.Id;
    }

    /// <summary>
    /// The job is saved with status Running from the start, not Pending.
    /// </summary>
    public async Task<int> AddAccessImportJob(CancellationToken ct = default)
    {
        var job = new Job
        {
            Status = JobStatus.Running,
            Type = JobType.AccessImport
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Access Import Job");
        }
        else
        {
            _logger.LogError("Failed queuing Access Import Job");
        }

        return job.Id;
    }

    /// <summary>
    /// Like the import job, it is saved directly with status Running.
    /// </summary>
    public async Task<int> AddCleanUpJob(CancellationToken ct = default)
    {
        var job = new Job
        {
            Status = JobStatus.Running,
            Type = JobType.CleanUp
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Cleanup Job");
        }
        else
        {
            _logger.LogError("Failed queuing Cleanup Job");
        }

        return job.Id;
    }
    
    /// <summary>
    /// Same flow as AddAccessExportJob, keyed on the source "Event"; it returns 0 when export is
    /// off or a job for this event is pending.
    /// </summary>
    public async Task<int> AddEventAccessExportJob(int eventId, CancellationToken ct = default)
    {
        if (!IsAccessExportActive())
        {
            return 0;
        }

        if (await _repository.AnyPending(eventId, "Event", JobType.AccessExport, ct))
        {
            _logger.LogWarning("Cannot queue duplicate Access Export Job for Event (ID: {EventId})", eventId);
            return 0;
        }

        var job = new Job
        {
            Type = JobType.AccessExport,
            EntitySource = "Event",
            SourceId = eventId,
            Status = JobStatus.Pending
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Access Export Job for Event (ID: {EventId})", eventId);
            _accessExportState.Start();
        }
        else
        {
            _logger.LogError("Failed queuing Access Export Job for Event (ID: {EventId})", eventId);
        }

        return job.Id;
    }
    
    /// <summary>
    /// Same flow again with the source "Badge". The job type stays AccessExport, so only the source
    /// tells it apart from the attendee and event export jobs.
    /// </summary>
    public async Task<int> AddRevokeAccessExportJob(int badgeId, CancellationToken ct = default)
    {
        if (!IsAccessExportActive())
        {
            return 0;
        }

        if (await _repository.AnyPending(badgeId, "Badge", JobType.AccessExport, ct))
        {
            _logger.LogWarning("Cannot queue duplicate Access Export Job for Badge (ID: {BadgeId})", badgeId);
            return 0;
        }

        var job = new Job
        {
            Type = JobType.AccessExport,
            EntitySource = "Badge",
            SourceId = badgeId,
            Status = JobStatus.Pending
        };

        if (await _repository.SaveJobAsync(job, ct) > 0)
        {
            _logger.LogInformation("Queued Revoke Access Export Job for Badge (ID: {BadgeId})", badgeId);
            _accessExportState.Start();
        }
        else
        {
            _logger.LogError("Failed queuing Access Export Job for Badge (ID: {BadgeId})", badgeId);
        }

        return job.Id;
    }

    public Task<bool> AnyPending(int id, string entitySource, JobType jobType, CancellationToken ct = default)
    {
        return _repository.AnyPending(id, entitySource, jobType, ct);
    }

    /// <summary>
    /// This is the shared gate for all three access export methods.
    /// </summary>
    private bool IsAccessExportActive()
    {
        return _accessSettings.Value.ExportActive;
    }
}
