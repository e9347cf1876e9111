// Stand-in for the VarioITBase licence library of the access-control client (not served).
// It makes no key and grants nothing: AllowStart always refuses.
namespace VarioITBase;

public class Lic
{
    /// <summary>Always refuses: the return code stays 0, which the client reads as unlicensed.</summary>
    public void AllowStart(string vendor, string product, string systemId, string activationCode, ref int ret)
    {
        ret = 0;
    }
}

public static class LicBase
{
    /// <summary>This machine's id: /etc/machine-id where there is one, else the machine name.</summary>
    public static string GetSysID()
    {
        const string machineIdFile = "/etc/machine-id";
        return File.Exists(machineIdFile) ? File.ReadAllText(machineIdFile).Trim() : Environment.MachineName;
    }
}
