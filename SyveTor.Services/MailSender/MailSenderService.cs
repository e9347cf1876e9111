/*
 * Builds outgoing e-mails and sends them over SMTP with MailKit, recording each attempt as a job.
 * These are test, visitor check-in, evacuation-list and invitation mails with calendar data. Apart
 * from the test mail, builders only put the finished MimeMessage into the shared MailJobQueue, and
 * SendEmailJobAsync is the entry point for sending a queued job. SendEmailAsync adds the sender
 * and Bcc from settings, opens one SMTP connection per message and moves the job from pending
 * through running to success or failed. Settings are swapped at runtime through a static event, so
 * each instance must be disposed to unsubscribe.
 */
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using MimeKit;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using SmartFormat;
using Attendee = SyveTor.Shared.Entities.Attendee;
using SyveTor.Shared.Helpers;
using SyveTor.Services.Settings;
using System.Net;
using System.Reflection;

namespace SyveTor.Services.MailSender
{
    public class MailSenderService : IDisposable
    {
        private readonly ILogger<MailSenderService> _logger;
        private readonly JobService _jobService;
        private readonly ReportService _reportService;
        private readonly MailJobQueue _mailJobQueue;
        /// <summary>
        /// Not readonly because OnSettingsChanged replaces it; methods read .Value at use time
        /// instead of caching it.
        /// </summary>
        private Settings<SmtpSettings> _smtpSettings;

        public MailSenderService(ReportService reportService, JobService jobService, MailJobQueue mailJobQueue, ILogger<MailSenderService> logger, Settings<SmtpSettings> smtpSettings)
        {
            _reportService = reportService;
            _jobService = jobService;
            _mailJobQueue = mailJobQueue;
            _logger = logger;
            _smtpSettings = smtpSettings;

            // The event is static, so this subscription keeps the instance reachable until Dispose
            // removes it.
            SettingsService.SettingsChanged += OnSettingsChanged;
        }

        private void OnSettingsChanged(object? sender, SettingsChangedEventArgs e)
        {
            // Notifications for other settings types are ignored.
            if (e.Settings is Settings<SmtpSettings> smtpSettings)
            {
                _smtpSettings = smtpSettings;
            }
        }

        public void Dispose()
        {
            // Must run for every instance; with the scoped registration the container calls it
            // when the scope ends.
            SettingsService.SettingsChanged -= this.OnSettingsChanged;
        }

        public async Task SendTestEmailAsync(string recipient, CancellationToken ct = default)
        {
            // Sent directly rather than queued, so SMTP errors reach the caller.
            using var mail = CreateMail(subject: "Testmail", htmlMessage: "Dies ist eine Test-Email von SMARTentry Visit.", _smtpSettings.Value, recipient);
            await SendEmailAsync(mail, ct);
        }

        public async Task SendEmailJobAsync(MailJob mailJob, CancellationToken ct = default)
        {
            // A message of any other type cannot be sent, so it is recorded as a failed job and
            // dropped without throwing.
            if (mailJob.Message is not MimeMessage mail)
            {
                var t = mailJob.Message.GetType();
                _logger.LogError("MailJobQueue: MailJob message of type '{t}' is not supported.", t);
                await _jobService.AddMailJob($"Invalid mail message type ({t}).", JobStatus.Failed, ct);
                return;
            }

            try
            {
                await SendEmailAsync(mail, ct);
            }
            finally
            {
                // The message is disposed whether sending succeeds or fails, so it must not be
                // reused after this call.
                mail.Dispose();
            }
        }

        public async Task SendEmailAsync(MimeMessage mail, CancellationToken ct)
        {
            // The job row is created before validation, so a missing sender or a connection error
            // still leaves a failed job with the exception text.
            var jobId = await _jobService.AddMailJob(mail.Subject, JobStatus.Pending, ct);

            try
            {
                var settings = _smtpSettings.Value;

                if (string.IsNullOrWhiteSpace(settings.From))
                {
                    throw new ServiceException("Es wurde kein Absender in den Einstellungen angegeben.");
                }

                // add Bcc from settings
                if (settings.Bcc != null)
                {
                    // Bcc is comma-separated; blank parts are skipped and each address is trimmed.
                    // A value of three parts with a blank middle part adds two Bcc recipients.
                    foreach (var bcc in settings.Bcc.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(bcc))
                            mail.Bcc.Add(new MailboxAddress("", bcc.Trim()));
                    }
                }

                // The sender is added at send time, so queued messages use whatever sender is
                // configured when they go out.
                mail.From.Add(new MailboxAddress(settings.FromName, settings.From));

                await _jobService.UpdateJobAsync(jobId, JobStatus.Running, mail.Subject, ct);

                // Each message gets its own connection, and the using disposes the client even
                // when sending throws before the disconnect.
                using var smtpClient = await BuildSmtpClient(ct);
                var response = await smtpClient.SendAsync(mail, ct);
                _logger.LogDebug("SmtpServer response {resp}", response);
                await smtpClient.DisconnectAsync(quit: true, ct);

                await _jobService.UpdateJobAsync(jobId, JobStatus.Success, mail.Subject, ct);
            }
            catch (Exception e)
            {
                // Records the error text on the job, then rethrows so callers still see the
                // exception.
                await _jobService.UpdateJobAsync(jobId, JobStatus.Failed, e.Message, ct);
                throw;
            }
        }

        public void SendCheckInMail(Attendee attendee, EditEventDto eventValue, PersonListDto contactPerson)
        {
            try
            {
                // Validation, template and address errors are all caught below and only logged, so
                // a check-in never fails because its notification could not be built.
                ArgumentException.ThrowIfNullOrWhiteSpace(attendee.FullName);

                var subject = $"[SEV] Besucher '{attendee.FullName}' hat sich angemeldet";
                var htmlMessage = BuildCheckInText(attendee, contactPerson, eventValue);

                // With no receiver, CreateMail adds no To address; the contact person is then
                // added with a display name.
                string? receiver = null;

                var mail = CreateMail(subject, htmlMessage, _smtpSettings.Value, receiver, null);
                mail.To.Add(new MailboxAddress(contactPerson.FullName, contactPerson.EmailAddress));

                _mailJobQueue.Add(new MailJob(mail));
            }
            catch (Exception e)
            {
                _logger.LogError("Exception while queueing checkin mail. Message = {msg}", e.Message);
                return;
            }
        }

        public void SendEvacuationMail(string reportPath)
        {
            // Unlike the check-in path, this throws when no evacuation address is configured.
            ArgumentException.ThrowIfNullOrWhiteSpace(_smtpSettings.Value.EvacuateMailAddress);

            var subject = $"[SEV] Evakuierungsliste {DateTime.Now:dd.MM.yyyy HH:mm}";
            var htmlMessage = BuildEvacuationText();
            var receiver = _smtpSettings.Value.EvacuateMailAddress; // multiple receivers supported
            // reportPath is attached as a file through BodyBuilder, so the file has to exist when
            // the mail is built.
            var mail = CreateMail(subject, htmlMessage, _smtpSettings.Value, receiver, reportPath);
            mail.Priority = MessagePriority.Urgent;

            _mailJobQueue.Add(new MailJob(mail));
        }

        public async Task SendInvitationMail(InviteDto data, Invitation invite, string icsContent)
        {
            if (string.IsNullOrWhiteSpace(data.Contact.EmailAddress))
            {
                throw new ServiceException("Wenn Einladungen versendet werden sollen, muss der Ansprechpartner eine E-Mail Adresse haben.");
            }

            var subject = $"{(invite.IsUpdate ? "Einladung (Aktualisierung)" : "Einladung")} - {data.Description}";
            var htmlMessage = BuildInvitationText(data);

            // Built by hand instead of through CreateMail, so no settings footer is appended. The
            // body is a mixed multipart of HTML text, the calendar part and the PDF.
            var mail = new MimeMessage() { Subject = subject };

            mail.ReplyTo.Add(new MailboxAddress(data.Contact.FullName, data.Contact.EmailAddress));
            mail.To.Add(new MailboxAddress(data.Person.FullName, data.Person.EmailAddress));

            var multiPart = new Multipart("mixed");

            var htmlBody = new TextPart(MimeKit.Text.TextFormat.Html) { Text = htmlMessage };
            multiPart.Add(htmlBody);

            AddIcsToMail(multiPart, "PUBLISH", icsContent);
            
            // The invitation PDF is generated for the invitation's id and loaded as a MIME entity
            // with a PDF content type. The body is assigned only after every part has been added.
            await using (var stream = _reportService.GenerateInvitation(invite.Id))
            {
                var attachment = await MimeEntity.LoadAsync(new ContentType("application", "pdf"), stream);
                attachment.IsAttachment = true;
                attachment.ContentDisposition = new ContentDisposition("attachment") { FileName = "invitation.pdf" };

                multiPart.Add(attachment);
                mail.Body = multiPart;
            }

            _mailJobQueue.Add(new MailJob(mail));
        }
        public void SendInvitationMailForContact(EditEventDto data, bool isUpdate, string icsContent)
        {
            if (string.IsNullOrWhiteSpace(data.ContactPerson.EmailAddress))
            {
                throw new ServiceException("Wenn Einladungen versendet werden sollen, muss der Ansprechpartner eine E-Mail Adresse haben.");
            }
            // Cancelled status takes priority; otherwise a positive Id gives the updated prefix
            // and 0 or below gives the new prefix. For example, Id 5 with an active status gives
            // the updated prefix.
            var subject = $"{(data.Status == EventStatus.Cancelled ? "[ABGESAGT] Termin" : (data.Id > 0 ? "[AKTUALISIERT] Termin" : "[NEU] Termin"))} - {data.Description}";

            var mail = new MimeMessage() { Subject = subject };

            mail.ReplyTo.Add(new MailboxAddress(data.ContactPerson.FullName, data.ContactPerson.EmailAddress));
            // The contact person is both recipient and reply-to, so the calendar entry reaches
            // their own mailbox.
            mail.To.Add(new MailboxAddress(data.ContactPerson.FullName, data.ContactPerson.EmailAddress));

            var multiPart = new Multipart("mixed");

            var msg = "Sie können nicht auf diese Nachricht antworten.";

            var htmlBody = new TextPart(MimeKit.Text.TextFormat.Plain) { Text = msg };
            multiPart.Add(htmlBody);

            // CANCEL for cancelled events and PUBLISH otherwise; this content-type method should
            // agree with the METHOD inside icsContent.
            var status = data.Status == EventStatus.Cancelled ? "CANCEL" : "PUBLISH";
            AddIcsToMail(multiPart, status, icsContent);

            mail.Body = multiPart;

            // Marks the whole message as a calendar message for clients that read the
            // Content-class header.
            mail.Headers.Add("Content-class", "urn:content-classes:calendarmessage");

            _mailJobQueue.Add(new MailJob(mail));
        }

        /// <summary>
        /// True only when server, a positive port and a sender are all set; credentials are not
        /// checked, since NoAuth setups need none.
        /// </summary>
        public bool IsMailConfigured()
        {
            var hasServer = !string.IsNullOrWhiteSpace(_smtpSettings.Value.SmtpServer);
            var hasPort = _smtpSettings.Value.SmtpPort > 0;
            var hasSender = !string.IsNullOrWhiteSpace(_smtpSettings.Value.From);
            return hasServer && hasPort && hasSender;
        }

        private static void AddIcsToMail(Multipart part, string method, string icsContent)
        {
            // A text/calendar part carrying the method parameter, Base64-encoded so the UTF-8 text
            // survives transport, with inline disposition and a file name.
            var icsBody = new TextPart("calendar");
            icsBody.SetText(System.Text.Encoding.UTF8, icsContent);
            icsBody.ContentType.Parameters.Add("method", method);
            icsBody.ContentTransferEncoding = ContentEncoding.Base64;
            icsBody.ContentDisposition = new ContentDisposition
            {
                IsAttachment = false,
                Disposition = "inline",
                FileName = "event.ics",
            };

            part.Add(icsBody);
        }

        private static MimeMessage CreateMail(string subject, string htmlMessage, SyveTor.Shared.Entities.SmtpSettings mailSettings, string? recipient = null, string? attachment = null)
        {
            var mail = new MimeMessage();

            if (recipient != null)
            {
                // Comma-separated recipients; empty and blank parts are skipped and the rest are
                // trimmed.
                foreach (var to in recipient.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrWhiteSpace(to))
                        mail.To.Add(new MailboxAddress("", to.Trim()));
                }
            }

            mail.Subject = subject;

            var builder = new BodyBuilder
            {
                HtmlBody = htmlMessage + mailSettings.Footer,
            };

            if (attachment != null)
            {
                builder.Attachments.Add(attachment);
            }

            mail.Body = builder.ToMessageBody();

            return mail;
        }

        private async Task<SmtpClient> BuildSmtpClient(CancellationToken cancellationToken = default)
        {
            var smtpClient = new SmtpClient();
            try
            {
                await smtpClient.ConnectAsync(_smtpSettings.Value.SmtpServer?.Trim(), _smtpSettings.Value.SmtpPort, _smtpSettings.Value.EnableSsl, cancellationToken);

                if (!_smtpSettings.Value.NoAuth)
                {
                    // Drops the XOAUTH mechanism from the server's advertised list before
                    // authenticating with user and password.
                    smtpClient.AuthenticationMechanisms.Remove("XOAUTH");

                    await smtpClient.AuthenticateAsync(_smtpSettings.Value.User, _smtpSettings.Value.Pass, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // if any error occurs, gracefully close the connection and log it
                await smtpClient.DisconnectAsync(quit: true, cancellationToken);

                _logger.LogError(ex, "Error while connecting to SMTP Server.");

                // Rethrown so that SendEmailAsync marks the job failed.
                throw;
            }

            return smtpClient;
        }

        private string BuildInvitationText(InviteDto messageData)
        {
            // The template is read from disk on every call, so edits apply without a restart and a
            // missing file throws.
            var fileContent = File.ReadAllText(Path.Combine(AppHelpers.ServerTemplatesPath, "Invitation_mail.tmpl"));

            // Values are HTML-encoded before SmartFormat fills the HTML template, so a name such
            // as "A & B" appears as "A &amp; B" and stays text, not markup.
            return Smart.Format(fileContent, HtmlEncodeValues(messageData));
        }

        private string BuildCheckInText(Attendee attendee, PersonListDto contactPerson, EditEventDto eventValue)
        {
            var fileContent = File.ReadAllText(Path.Combine(AppHelpers.ServerTemplatesPath, "CheckIn_mail.tmpl"));

            return Smart.Format(fileContent, HtmlEncodeValues(new { Attendee = attendee, Contact = contactPerson, Event = eventValue }));
        }

        /// <summary>
        /// Recursively copies an object graph with strings HTML-encoded. Primitives, enums and
        /// IFormattable values such as numbers and dates pass through unchanged. Sequences become
        /// lists, and other objects become dictionaries of their public, readable, non-indexed
        /// properties, which SmartFormat can address by name.
        /// </summary>
        private static object? HtmlEncodeValues(object? value, HashSet<object>? visited = null)
        {
            if (value is null) return null;
            // Checked before the IEnumerable branch because a string is itself a sequence of
            // chars.
            if (value is string text) return WebUtility.HtmlEncode(text);

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is IFormattable) return value;

            visited ??= new HashSet<object>(ReferenceEqualityComparer.Instance);
            if (!visited.Add(value)) return null;

            object result = value is System.Collections.IEnumerable items
                ? items.Cast<object?>().Select(i => HtmlEncodeValues(i, visited)).ToList()
                : type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .ToDictionary(p => p.Name, p => HtmlEncodeValues(p.GetValue(value), visited));

            // Removing the object afterwards leaves only ancestors marked. An object that contains
            // itself yields null at the inner reference, while one object reached through two
            // separate branches is encoded twice.
            visited.Remove(value);
            return result;
        }

        private string BuildEvacuationText()
        {
            // Returned without SmartFormat, so any braces in this template appear literally.
            var fileContent = File.ReadAllText(Path.Combine(AppHelpers.ServerTemplatesPath, "Evacuation_mail.tmpl"));

            return fileContent;
        }
    }
}
