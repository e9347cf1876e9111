using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using SyveTor.Shared.Entities;

namespace SyveTor.Services;

/// <summary>
/// Watches the IMAP inbox: the unseen mails are handed to NewMailFound at start and whenever new ones arrive (IDLE
/// where the server has it, else a check every CheckInterval minutes); then each is deleted
/// (DeleteMailsAfterProcessing, when handled without error) or left marked as read. A lost connection is retried
/// after a minute until Exit.
/// </summary>
public class ImapIdleClient(ILogger<ImapIdleClient> logger)
{
    private CancellationTokenSource? _exit;

    public event EventHandler<MimeMessage>? NewMailFound;

    public Task RunAsync(ImapSettings settings)
    {
        var exit = new CancellationTokenSource();
        Interlocked.Exchange(ref _exit, exit)?.Cancel();
        return Task.Run(() => LoopAsync(settings, exit.Token));
    }

    public void Exit() => _exit?.Cancel();

    private async Task LoopAsync(ImapSettings settings, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await WatchAsync(settings, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                logger.LogError(e, "IMAP inbox {server} failed; retrying in a minute.", settings.IcsImapServer);
                await Task.Delay(TimeSpan.FromMinutes(1), ct).ContinueWith(_ => { });
            }
        }
    }

    private async Task WatchAsync(ImapSettings settings, CancellationToken ct)
    {
        using var client = new ImapClient();
        await client.ConnectAsync(settings.IcsImapServer?.Trim(), settings.IcsImapPort, settings.IcsEnableSsl, ct);
        if (!settings.IcsNoAuth)
        {
            client.AuthenticationMechanisms.Remove("XOAUTH");
            await client.AuthenticateAsync(settings.IcsUser, settings.IcsPass, ct);
        }
        var inbox = client.Inbox;
        await inbox.OpenAsync(FolderAccess.ReadWrite, ct);
        CancellationTokenSource? wait = null;
        // Only ends the wait: no command may be sent while IDLE runs.
        inbox.CountChanged += (_, _) => wait?.Cancel();
        while (!ct.IsCancellationRequested)
        {
            await HandleUnseenAsync(inbox, settings, ct);
            using (wait = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Servers end an IDLE after 30 minutes, so it is renewed before that.
                wait.CancelAfter(TimeSpan.FromMinutes(Math.Clamp(settings.CheckInterval, 1, 29)));
                if (client.Capabilities.HasFlag(ImapCapabilities.Idle))
                    await client.IdleAsync(wait.Token, ct);
                else
                    await Task.Delay(Timeout.Infinite, wait.Token).ContinueWith(_ => client.NoOpAsync(ct), ct).Unwrap();
            }
        }
        await client.DisconnectAsync(true, CancellationToken.None);
    }

    private async Task HandleUnseenAsync(IMailFolder inbox, ImapSettings settings, CancellationToken ct)
    {
        foreach (var uid in await inbox.SearchAsync(SearchQuery.NotSeen, ct))
        {
            var handled = true;
            using (var message = await inbox.GetMessageAsync(uid, ct))
            {
                try
                {
                    NewMailFound?.Invoke(this, message);
                }
                catch (Exception e)
                {
                    handled = false;
                    logger.LogError(e, "Mail {subject} could not be handled.", message.Subject);
                }
            }
            await inbox.AddFlagsAsync(uid, handled && settings.DeleteMailsAfterProcessing ? MessageFlags.Deleted | MessageFlags.Seen : MessageFlags.Seen, true, ct);
        }
        if (settings.DeleteMailsAfterProcessing) await inbox.ExpungeAsync(ct);
    }
}
