using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Plugins;

/// <summary>
/// Plug-in contract for an access-control system that exports and revokes door permissions and
/// reads attendees back.
/// </summary>
public interface IAccessPlugin
{
    bool IsConnected();
    string GetVersion();
    Result IsLicensed();
    string GetSystemKey();

    /// <summary>
    /// Exports permissions
    /// </summary>
    /// <param name="data">Permissions to export</param>
    /// <param name="exportOnBooking">defines if preconfigured permissions should be used (true) or booking data should be used (false)</param>
    int ExportPermissions(AddPermissionsDto data, bool exportOnBooking = false);
    /// <summary>
    /// The reference is the person's key in the external system, not the local id.
    /// </summary>
    void RevokePermissions(string externalPersonRef);

    /// <summary>
    /// Only persons matching the attendee flag prefix are returned; res carries the outcome text.
    /// </summary>
    IEnumerable<PersonSaltoDto> GetPersons(out string res, string attendeeFlag = "BES_");
}
