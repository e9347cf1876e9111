/*
 * Thread-safe blocking queue of mail jobs for the background mail service.
 */
using System.Collections.Concurrent;

namespace SyveTor.Services.MailSender;

public class MailJobQueue : BlockingCollection<MailJob>
{
}
