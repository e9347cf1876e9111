/*
 * Loads the license file and checks it against this machine's device Id, then publishes the
 * license and the outcome to the license state provider. The quota and module methods read
 * whatever license UpdateLicense last placed there and compare its limits with row counts in the
 * database. When no license can be loaded, a built-in trial license is published instead.
 */
using System.IO;
using DeviceId;
using FluentValidation.Results;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using Device = SyveTor.Shared.Entities.Device;
using SyveTor.License;
// ReSharper disable InvertIf

namespace SyveTor.Services;

public sealed class LicenseService
{
    private const string LICENSE_FILE = "sev.lic";
    /// <summary>
    /// Verification key passed to LicenseManager.LoadLicense together with the file path.
    /// </summary>
    private const string PUBLIC_KEY = "MIGbMBAGByqGSM49AgEGBSuBBAAjA4GGAAQBszFOb98DfcitizfUpCss8NtD5EINEdclVDLXTOqw3AxITvwOp6Uw7a3MQebEWRF7519D8rEQvOXfgaiMggW5LMQBn7LmEhO2ypKOGIzVW7jGRVlPecW8HqrZFghpWu/SAqUl3tssERd86QR8fUTZ/BzTHSdv69AF9gh6VekSnqm2UrQ=";

    private readonly ApplicationDbContext _ctx;
    private readonly ILogger _logger;
    private readonly LicenseStateProvider _stateProvider;
    /// <summary>
    /// Built once per instance from the data folder and the fixed file name.
    /// </summary>
    private readonly string _licensePath = Path.Combine(AppHelpers.GetDataPath(false), LICENSE_FILE);

    public LicenseService(IServiceProvider serviceProvider)
    {
        _stateProvider = serviceProvider.GetRequiredService<LicenseStateProvider>();
        _ctx = serviceProvider.GetRequiredService<ApplicationDbContext>();
        serviceProvider.GetRequiredService<IWebHostEnvironment>();
        _logger = serviceProvider.GetRequiredService<ILogger<LicenseService>>();
    }

    /// <summary>
    /// Computed once per process from the processor Id, the motherboard serial number and the
    /// system drive serial number, all added through the Windows branch of the builder. License
    /// validation compares against this value.
    /// </summary>
    public static string DeviceId { get; } = new DeviceIdBuilder()
        .OnWindows(windows => windows
            .AddProcessorId()
            .AddMotherboardSerialNumber()
            .AddSystemDriveSerialNumber())
        .ToString();

    public void UpdateDeviceId()
    {
        _stateProvider.SetDeviceId(DeviceId);
    }

    public string GetLicensePath() => _licensePath;

    /// <summary>
    /// Collects every problem into one ValidationResult: a missing file, an exception from loading,
    /// or the errors from the license's own validation. The result is valid only when none were
    /// added. A license that loads but fails validation is still published along with its errors; a
    /// missing or unloadable file publishes the trial license.
    /// </summary>
    public void UpdateLicense()
    {
        _logger.LogInformation("Updating license status");

        var validationResult = new ValidationResult();
        IAppLicense? license = null;
        var licensePath = GetLicensePath();

        // try loading file or catch exceptions
        if (!File.Exists(licensePath))
        {
            validationResult.Errors.Add(new ValidationFailure(string.Empty, "Lizenzdatei nicht gefunden."));
        }
        else
        {
            try
            {
                license = LicenseManager.LoadLicense(licensePath, PUBLIC_KEY);
            }
            catch (Exception e)
            {
                validationResult.Errors.Add(new ValidationFailure(nameof(Exception), e.Message));
            }
        }

        // validate license
        if (license != null)
        {
            // Validation runs only for a loaded license, so a missing file reports exactly one
            // error.
            var result = license.Validate(DeviceId);

            foreach (var error in result.Errors)
            {
                validationResult.Errors.Add(error);
            }
        }

        foreach (var error in validationResult.Errors)
        {
            _logger.LogError("License validation error -> Property: {name}, Error: '{message}'", error.PropertyName, error.ErrorMessage);
        }

        _logger.LogInformation("License is valid: {valid}", validationResult.IsValid);

        _stateProvider.SetLicense(license ?? CreateTrailLicense(), validationResult);
    }

    public bool CheckModule(ApplicationModule module)
    {
        return _stateProvider.License.HasModule(module);
    }

    public int GetOpenPersons()
    {
        // A limit of -1 makes this return 10. Otherwise the result is the limit minus the
        // non-deleted persons, for example 50 - 42 = 8.
        var max = GetMaxPersons();

        return max is -1 ? 10 : max - GetUsedPersons();
    }

    public int GetUsedPersons()
    {
        // Soft-deleted persons do not count against the quota; the device, event and user counts
        // below include every row.
        return _ctx.Persons.Count(p => !p.IsDeleted);
    }

    public int GetMaxPersons()
    {
        return _stateProvider.License.QuantityPersons;
    }

    public int GetOpenDevices()
    {
        return GetMaxDevices() - GetUsedDevices();
    }

    public int GetUsedDevices()
    {
        return _ctx.Devices.Count();
    }

    public int GetMaxDevices()
    {
        return _stateProvider.License.QuantityDevices;
    }

    public int GetUsedEvents()
    {
        return _ctx.Events.Count();
    }

    public int GetMaxEvents()
    {
        return _stateProvider.License.QuantityEvents;
    }

    public int GetUsedUsers()
    {
        return _ctx.Users.Count();
    }

    public int GetMaxUsers()
    {
        return _stateProvider.License.QuantityUsers;
    }

    /// <summary>
    /// Fallback license tied to this device, with no expiry, 10 persons, 5 events, 1 user and no
    /// devices. Holder and Supporter use nested initializers, so they set properties on the objects
    /// AppLicense already holds rather than replacing them.
    /// </summary>
    private static AppLicense CreateTrailLicense() =>
        new AppLicense
        {
            DeviceId = DeviceId,
            SerialNumber = "DEMO",
            Edition = LicenseEdition.Trail,
            ExpirationDate = DateTime.MaxValue,
            SubscriptionDate = DateTime.MaxValue,
            CreateDate = DateTime.Now,
            QuantityDevices = 0,
            QuantityEvents = 5,
            QuantityPersons = 10,
            QuantityUsers = 1,
            Holder = { CompanyName = "DEMO" },
            Supporter =
            {
                Name = "Sample Vendor GmbH",
                Address = "Musterweg 1",
                City = "00000 Musterstadt",
                EmailAddress = "info@vendor.example",
                PhoneNumber = "+49 0000 0000 0"
            }
        };
}
