/*
 * Registers mail sending: one shared queue, a sender per scope that puts messages into it, and a
 * hosted background service.
 */
using Microsoft.Extensions.DependencyInjection;

namespace SyveTor.Services.MailSender;

public static class ServiceCollectionExtensions
{
    public static void AddMailSenderService(this IServiceCollection services)
    {
        services.AddSingleton<MailJobQueue>();
        services.AddScoped<MailSenderService>();
        services.AddHostedService<MailJobBackgroundService>();
    }
}
