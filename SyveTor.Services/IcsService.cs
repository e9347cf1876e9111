/*
 * Records each received mail as an ICS job, then passes each calendar part to
 * InvitationService.CreateOrUpdateEvent. The job is added before anything else, so a skipped or
 * failing mail still leaves a job. That job ends Success (also when skipped) or Failed. SkipReason
 * checks the sender against stored persons and against the current ImapSettings. SettingsChanged
 * swaps those settings in when the static SettingsService event reports new ImapSettings, and
 * Dispose detaches that handler.
 */
using Microsoft.EntityFrameworkCore;
using MimeKit;
using SyveTor.Data;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;

namespace SyveTor.Services;

/// <summary>
/// Turns the iCalendar parts of a received mail into events through InvitationService; every mail is kept as an ICS
/// job. Only senders who may host (or all, when AllowAllSenders is set) are handled, never a host who ignores ICS.
/// </summary>
public class IcsService : IDisposable
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly InvitationService _invitationService;
    private readonly JobService _jobService;
    private readonly ILogger _logger;
    private readonly IServiceScopeFactory _scopeFactory;
    private Settings<ImapSettings> _icsSettings;

    public IcsService(IDbContextFactory<ApplicationDbContext> contextFactory, InvitationService invitationService, JobService jobService,
        Settings<ImapSettings> icsSettings, ILogger<IcsService> logger, IServiceScopeFactory scopeFactory)
    {
        _contextFactory = contextFactory;
        _invitationService = invitationService;
        _jobService = jobService;
        _logger = logger;
        _icsSettings = icsSettings;
        _scopeFactory = scopeFactory;
        SettingsService.SettingsChanged += SettingsChanged;
    }

    public void Dispose() => SettingsService.SettingsChanged -= SettingsChanged;

    private void SettingsChanged(object sender, SettingsChangedEventArgs e)
    {
        if (e.Settings is Settings<ImapSettings> settings) _icsSettings = settings;
    }

    public async Task ParseMessage(MimeMessage message, CancellationToken ct = default)
    {
        // With no From mailbox the sender is the empty string, and the checks below still run on
        // it.
        var sender = message.From.Mailboxes.FirstOrDefault()?.Address ?? "";
        var jobId = await _jobService.AddIcsJob(message.Subject, sender, ct);
        try
        {
            // A part counts as a calendar by MIME type text/calendar or application/ics, or by a
            // file name ending in .ics in any letter case.
            var calendars = message.BodyParts.OfType<MimePart>()
                .Where(p => p.ContentType.IsMimeType("text", "calendar") || p.ContentType.IsMimeType("application", "ics")
                         || p.FileName?.EndsWith(".ics", StringComparison.OrdinalIgnoreCase) == true)
                .Select(ReadText).ToList();
            // A mail without a calendar is skipped at once, without a database query.
            var skip = calendars.Count == 0 ? "no calendar" : await SkipReason(sender, ct);
            if (skip != null)
            {
                _logger.LogInformation("ICS mail from {sender} skipped: {reason}", sender, skip);
                await _jobService.UpdateJobAsync(jobId, JobStatus.Success, $"Skipped ({skip}): {message.Subject}", ct);
                return;
            }
            // Each mail gets an InvitationService of its own, with the settings in force now.
            using var scope = _scopeFactory.CreateScope();
            foreach (var calendar in calendars)
                await scope.ServiceProvider.GetRequiredService<InvitationService>().CreateOrUpdateEvent(calendar, ct);
            await _jobService.UpdateJobAsync(jobId, JobStatus.Success, message.Subject, ct);
        }
        catch (Exception e)
        {
            await _jobService.UpdateJobAsync(jobId, JobStatus.Failed, e.Message, ct);
            // The job is marked Failed before the exception is rethrown to the caller.
            throw;
        }
    }

    private async Task<string?> SkipReason(string sender, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // The ignore flag is checked first, so it wins even when AllowAllSenders is on; deleted
        // persons are not counted.
        if (await context.Persons.AnyAsync(p => !p.IsDeleted && p.EmailAddress == sender && p.IgnoreIcsInvites, ct))
            return "sender ignores ICS invites";
        if (!_icsSettings.Value.AllowAllSenders && !await _invitationService.EmailCanCreateEvent(sender, ct))
            return "sender may not host";
        return null;
    }

    private static string ReadText(MimePart part)
    {
        // A TextPart is decoded with its own charset; any other part is decoded from its transfer
        // encoding and read as UTF-8.
        if (part is TextPart text) return text.Text;
        using var stream = new MemoryStream();
        part.Content.DecodeTo(stream);
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
