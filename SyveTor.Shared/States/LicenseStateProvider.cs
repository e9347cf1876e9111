/*
 * Holds the current license, its validation result and the device id, and derives a license state
 * each time SetLicense is called. Checks run in order: any validation error gives Other, then a
 * past expiration date gives ValidityExpired, then the subscription check.
 */
using System.Reflection;
using SyveTor.License;
using FluentValidation.Results;

namespace SyveTor.Shared.States
{
    public sealed class LicenseStateProvider
    {
        private ValidationResult? _validationResult;
        public IEnumerable<ValidationFailure> ValidationFailures => _validationResult?.Errors ?? [];

        public string DeviceId { get; private set; } = string.Empty;
        public IAppLicense License { get; private set; } = new AppLicense();
        public LicenseState State { get; private set; } = LicenseState.NoLicense;
        private const int MAX_VERSION_DIFF = 30;

        public void SetDeviceId(string deviceId)
        {
            DeviceId = deviceId;
        }

        public void SetLicense(IAppLicense license, ValidationResult validationResult)
        {
            License = license;
            _validationResult = validationResult;
            State = CalculateStatus();
        }

        private LicenseState CalculateStatus()
        {
            if (_validationResult.Errors.Count > 0)
            {
                return LicenseState.Other;
            }
            if (License.ExpirationDate < DateTime.Now)
            {
                return LicenseState.ValidityExpired;
            }

            var assemblyName = Assembly.GetExecutingAssembly().GetName().Version ??
                               throw new ArgumentNullException(nameof(AssemblyName));
            // The executing assembly's major version is read as a year and its minor version as a
            // month, taking the first day of that month.
            var assemblyDateTime = new DateTime(assemblyName.Major, assemblyName.Minor, 1);
            var diff = License.SubscriptionDate.Subtract(assemblyDateTime);
            // SubscriptionExpired when the subscription date lies more than 30 days before that
            // build month; for example 31 days earlier gives Days of -31, which is below -30.
            if (diff.Days < -MAX_VERSION_DIFF)
            {
                return LicenseState.SubscriptionExpired;
            }

            return LicenseState.Valid;
        }
    }
}
