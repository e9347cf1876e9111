/*
 * Signs licences with a key pair generated here and loads them back through LicenseManager. The
 * tests check the device binding, the refusal of altered or foreign-signed files, and the mapping
 * to LicenseState. Each test writes to its own temp file, which Dispose removes. Save locks the
 * licence before signing it with the private key and pass phrase.
 */
using System.Text;
using FluentValidation;
using Newtonsoft.Json.Linq;
using SyveTor.License;
using SyveTor.License.Crypto;
using SyveTor.Shared.States;
using Xunit;

namespace SyveTor.Tests.License;

/// <summary>Licence files signed with a key pair made here (not the product's key) and loaded back through SyveTor.License.</summary>
public class LicenseTests : IDisposable
{
    private const string PassPhrase = "test-only";
    /// <summary>
    /// The key pair is static, so it is made once and shared by all tests in the class.
    /// </summary>
    private static readonly KeyPair Keys = LicenseManager.GenerateKeyPair(PassPhrase);
    private readonly string _path = Path.GetTempFileName();

    public void Dispose() => File.Delete(_path);

    private static AppLicense NewLicense(LicenseEdition edition = LicenseEdition.Starter) => new()
    {
        Edition = edition,
        DeviceId = "DEVICE-1",
        Holder = { CompanyName = "Test GmbH" },
        Supporter = { Name = "Dealer", Address = "Weg 1", City = "12345 Stadt", EmailAddress = "dealer@example.org", PhoneNumber = "0123" }
    };

    private void Save(AppLicense license, KeyPair keys)
    {
        // SaveLicense refuses a licence that Lock has not accepted, as
        // IncompleteLicense_CanNeitherBeLockedNorSigned shows.
        license.Lock();
        LicenseManager.SaveLicense(_path, license, keys.PrivateKey, PassPhrase);
    }

    [Theory]
    [InlineData(LicenseEdition.Starter, "DEVICE-1", true)]
    [InlineData(LicenseEdition.InspectAccess, "DEVICE-1", true)]
    [InlineData(LicenseEdition.Starter, "DEVICE-2", false)]
    public void SignedLicense_LoadsAndValidatesOnlyOnItsDevice(LicenseEdition edition, string deviceId, bool valid)
    {
        var license = NewLicense(edition);
        Save(license, Keys);

        var loaded = LicenseManager.LoadLicense(_path, Keys.PublicKey);

        Assert.Equal((license.SerialNumber, license.DeviceId, edition), (loaded.SerialNumber, loaded.DeviceId, loaded.Edition));
        Assert.Equal(license.Modules.Order(), loaded.Modules.Order());
        var result = loaded.Validate(deviceId);
        Assert.Equal(valid, result.IsValid);
        // On the wrong device, validation gives exactly one error, and that error is on DeviceId.
        if (!valid) Assert.Equal(nameof(IAppLicense.DeviceId), Assert.Single(result.Errors).PropertyName);
    }

    [Theory]
    [InlineData("moved to another device")]
    [InlineData("signed with another key")]
    public void TamperedLicense_IsRefused(string tampering)
    {
        if (tampering == "signed with another key")
            Save(NewLicense(), LicenseManager.GenerateKeyPair(PassPhrase));
        else
        {
            Save(NewLicense(), Keys);
            // The License property holds base64-encoded UTF-8 JSON. It is decoded, switched to
            // DEVICE-2 and re-encoded while the old signature stays, so loading must fail.
            var wrapper = JObject.Parse(File.ReadAllText(_path));
            var json = Encoding.UTF8.GetString(Convert.FromBase64String((string)wrapper["License"]!));
            wrapper["License"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(json.Replace("DEVICE-1", "DEVICE-2")));
            File.WriteAllText(_path, wrapper.ToString());
        }

        Assert.Throws<ValidationException>(() => LicenseManager.LoadLicense(_path, Keys.PublicKey));
    }

    [Theory]
    [InlineData(-1, "2030-01-01", "DEVICE-1", LicenseState.ValidityExpired)]
    [InlineData(1, "2030-01-01", "DEVICE-1", LicenseState.Valid)]
    // The build is 2024.5: a subscription more than 30 days before May 2024 is obsolete.
    [InlineData(1, "2024-03-31", "DEVICE-1", LicenseState.SubscriptionExpired)]
    [InlineData(1, "2024-04-15", "DEVICE-1", LicenseState.Valid)]
    [InlineData(1, "2030-01-01", "DEVICE-2", LicenseState.Other)]
    public void LoadedLicense_GivesItsState(int expiresInDays, string subscription, string device, LicenseState expected)
    {
        var license = NewLicense();
        // The expiry is relative to now: -1 day has passed, and 1 day ahead is still valid.
        license.ExpirationDate = DateTime.Now.AddDays(expiresInDays);
        license.SubscriptionDate = DateTime.Parse(subscription);
        Save(license, Keys);
        var loaded = LicenseManager.LoadLicense(_path, Keys.PublicKey);
        // A new provider starts at NoLicense. SetLicense takes the licence along with its
        // validation for the given device, and a device mismatch gives Other rather than an expiry
        // state.
        var state = new LicenseStateProvider();
        Assert.Equal(LicenseState.NoLicense, state.State);

        state.SetLicense(loaded, loaded.Validate(device));

        Assert.Equal(expected, state.State);
    }

    [Fact]
    public void IncompleteLicense_CanNeitherBeLockedNorSigned()
    {
        var license = NewLicense();
        // Without a supporter name the licence is incomplete.
        license.Supporter.Name = null;

        Assert.Throws<ValidationException>(license.Lock);
        Assert.Throws<InvalidOperationException>(() => LicenseManager.SaveLicense(_path, license, Keys.PrivateKey, PassPhrase));
    }
}
