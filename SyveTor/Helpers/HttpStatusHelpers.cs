/*
 * Maps an HTTP status code to a short title and description. Codes in a fixed table get an English
 * title and a German description. Other codes fall back to the name from the framework's
 * HttpStatusCode enum with a generic English description, and codes the enum does not define get
 * an 'Unknown Status' pair. Nothing is computed beyond these lookups, and the table is built once,
 * when the class is first used.
 */
using System.Net;

namespace SyveTor.Helpers;

internal static class HttpStatusHelpers
{
    /// <summary>
    /// The table covers selected codes from 100 to 505 and skips others, such as 426, which
    /// therefore take the enum fallback. The 418 entry's title and description include literal
    /// quote characters.
    /// </summary>
    private static readonly Dictionary<int, (string Title, string Description)> ResponseCodeMap = new()
    {
        { 100, ("Continue", "Client soll mit der Anfrage fortfahren.") },
        { 101, ("Switching Protocols", "Der Server wechselt die Protokolle wie angefordert.") },
        { 102, ("Processing", "Der Server verarbeitet die Anfrage, aber es liegt noch keine Antwort vor.") },
        { 200, ("OK", "Anfrage erfolgreich.") },
        { 201, ("Created", "Ressource erfolgreich erstellt.") },
        { 202, ("Accepted", "Anfrage zur Verarbeitung angenommen.") },
        { 203, ("Non-Authoritative Information", "Zurückgegebene Metadaten stammen von einem Dritten.") },
        { 204, ("No Content", "Anfrage erfolgreich; keine Inhalte zurückzugeben.") },
        { 205, ("Reset Content", "Client sollte die Ansicht zurücksetzen.") },
        { 206, ("Partial Content", "Teilweise erfolgreiche GET-Anfrage (Byte-Bereiche).") },
        { 207, ("Multi-Status", "Mehrere Statusangaben für WebDAV.") },
        { 300, ("Multiple Choices", "Mehrere Optionen für die Ressource.") },
        { 301, ("Moved Permanently", "Ressource dauerhaft an eine neue URI verschoben.") },
        { 302, ("Found", "Ressource vorübergehend unter anderer URI.") },
        { 303, ("See Other", "Siehe andere URI mittels GET.") },
        { 304, ("Not Modified", "Ressource seit der letzten Anfrage nicht verändert.") },
        { 305, ("Use Proxy", "Es muss der angegebene Proxy verwendet werden.") },
        { 307, ("Temporary Redirect", "Vorübergehende Weiterleitung; gleiche Methode verwenden.") },
        { 308, ("Permanent Redirect", "Dauerhafte Weiterleitung; gleiche Methode verwenden.") },
        { 400, ("Bad Request", "Server kann die Anfrage aufgrund eines Clientfehlers nicht verarbeiten.") },
        { 401, ("Unauthorized", "Authentifizierung ist erforderlich.") },
        { 402, ("Payment Required", "Reserviert für zukünftige Verwendung.") },
        { 403, ("Forbidden", "Server weigert sich, die Anfrage auszuführen.") },
        { 404, ("Not Found", "Ressource nicht gefunden.") },
        { 405, ("Method Not Allowed", "HTTP-Methode für die Ressource nicht erlaubt.") },
        { 406, ("Not Acceptable", "Ressource nicht in akzeptablem Format verfügbar.") },
        { 407, ("Proxy Authentication Required", "Proxy-Authentifizierung erforderlich.") },
        { 408, ("Request Timeout", "Server hat zu lange auf die Anfrage gewartet.") },
        { 409, ("Conflict", "Anfrage steht im Widerspruch zum aktuellen Zustand.") },
        { 410, ("Gone", "Ressource wurde dauerhaft entfernt.") },
        { 411, ("Length Required", "Content-Length-Header wird benötigt.") },
        { 412, ("Precondition Failed", "Eine oder mehrere Vorbedingungen der Anfrage sind fehlgeschlagen.") },
        { 413, ("Payload Too Large", "Anfragedaten sind zu groß.") },
        { 414, ("URI Too Long", "Anforderungs-URI ist zu lang.") },
        { 415, ("Unsupported Media Type", "Medientyp der Anfrage wird nicht unterstützt.") },
        { 416, ("Range Not Satisfiable", "Angeforderter Bereich ist nicht verfügbar.") },
        { 417, ("Expectation Failed", "Erwartung aus der Anfrage konnte nicht erfüllt werden.") },
        { 418, ("\"I'm a teapot\"", "\"RFC 2324 Aprilscherz — kein echter Fehler.\"") },
        { 422, ("Unprocessable Entity", "Server versteht die Anfrage, kann sie aber nicht verarbeiten.") },
        { 425, ("Too Early", "Wiederholung der Anfrage könnte Probleme verursachen.") },
        { 429, ("Too Many Requests", "Rate-Limit überschritten.") },
        { 500, ("Internal Server Error", "Server hat einen unerwarteten Zustand festgestellt.") },
        { 501, ("Not Implemented", "Server unterstützt die angeforderte Funktionalität nicht.") },
        { 502, ("Bad Gateway", "Ungültige Antwort vom Upstream-Server.") },
        { 503, ("Service Unavailable", "Server ist derzeit nicht in der Lage, die Anfrage zu verarbeiten.") },
        { 504, ("Gateway Timeout", "Upstream-Server hat nicht rechtzeitig geantwortet.") },
        { 505, ("HTTP Version Not Supported", "Server unterstützt diese HTTP-Version nicht.") },
    };

    /// <summary>
    /// A table hit returns directly; otherwise Enum.IsDefined decides between the two fallbacks.
    /// For example, 404 yields ('Not Found', 'Ressource nicht gefunden.'), 426 yields
    /// ('UpgradeRequired', 'No specific message available for this status code.'), and 999 yields
    /// ('Unknown Status', 'No information available for this status code.').
    /// </summary>
    public static (string Title, string Description) GetResponseMessage(int statusCode)
    {
        if (ResponseCodeMap.TryGetValue(statusCode, out var message))
            return message;

        // The enum name is its identifier form without spaces, unlike the table's titles, so the
        // two sources give differently styled titles.
        return Enum.IsDefined(typeof(HttpStatusCode), statusCode)
            ? (((HttpStatusCode)statusCode).ToString(),
                "No specific message available for this status code.")
            : ("Unknown Status", "No information available for this status code.");
    }
}
