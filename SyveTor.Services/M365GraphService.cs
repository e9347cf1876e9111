using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Identity.Client;
using SyveTor.Shared.Entities;

namespace SyveTor.Services;

/// <summary>
/// Reads the configured mailbox of a Microsoft 365 tenant through Microsoft Graph, signed in as the app (client
/// credentials). A failure is thrown wrapped, the MSAL exception inside.
/// </summary>
public class M365GraphService(M365Settings settings)
{
    private const string Graph = "https://graph.microsoft.com";

    /// <summary>True when the inbox holds a meeting message or a mail with an .ics attachment.</summary>
    public async Task<bool> AnyIcsMailsAsync(CancellationToken ct = default)
    {
        try
        {
            var app = ConfidentialClientApplicationBuilder.Create(settings.ClientId)
                .WithClientSecret(settings.ClientSecret)
                .WithTenantId(settings.TenantId)
                .Build();
            var token = await app.AcquireTokenForClient([$"{Graph}/.default"]).ExecuteAsync(ct);
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var url = $"{Graph}/v1.0/users/{Uri.EscapeDataString(settings.UserId ?? "")}/mailFolders/inbox/messages"
                    + "?$top=50&$select=subject&$expand=attachments($select=name,contentType)";
            using var response = await http.GetAsync(url, ct);
            var body = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Graph answered {(int)response.StatusCode}: {body}");
            return JsonDocument.Parse(body).RootElement.GetProperty("value").EnumerateArray().Any(m =>
                m.TryGetProperty("@odata.type", out var type) && type.GetString()!.StartsWith("#microsoft.graph.eventMessage")
                || m.TryGetProperty("attachments", out var attachments) && attachments.EnumerateArray().Any(a =>
                    a.GetProperty("name").GetString()?.EndsWith(".ics", StringComparison.OrdinalIgnoreCase) == true
                    || a.GetProperty("contentType").GetString() == "text/calendar"));
        }
        catch (Exception e)
        {
            throw new InvalidOperationException($"M365: {e.Message}", e);
        }
    }
}
