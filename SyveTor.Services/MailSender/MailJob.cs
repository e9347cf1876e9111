/*
 * Wraps one outgoing mail message, held as an untyped object, for queuing.
 */
namespace SyveTor.Services.MailSender;

public class MailJob
{
    public MailJob(object message)
    {
        Message = message;
    }

    public object Message { get; }
}
