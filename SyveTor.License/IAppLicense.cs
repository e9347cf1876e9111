/*
 * Defines the contract for an application license together with enums for license state and
 * edition. Newtonsoft.Json attributes mark which members must appear in serialized license data
 * and which stay out of it. Checking the license against a device id reports its outcome as a
 * FluentValidation result.
 */
using System;

using FluentValidation.Results;

using Newtonsoft.Json;

namespace SyveTor.License
{
    public interface IAppLicense
    {
        /// <summary>
        /// When a JsonRequired member is missing from the input, Newtonsoft.Json throws during
        /// deserialization.
        /// </summary>
        [JsonRequired] string SerialNumber { get; set; }
        [JsonRequired] string LicenseNumber { get; }
        [JsonRequired] string DeviceId { get; set; }
        [JsonRequired] string Version { get; set; }
        LicenseHolder Holder { get; }
        LicenseSupporter Supporter { get; }
        [JsonRequired] DateTime CreateDate { get; }
        [JsonRequired] DateTime ExpirationDate { get; set; }
        [JsonRequired] DateTime SubscriptionDate { get; set; }
        LicenseEdition Edition { get; set; }

        int QuantityPersons { get; set; }
        int QuantityEvents { get; set; }
        int QuantityUsers { get; set; }
        int QuantityDevices { get; set; }

        /// <summary>
        /// JsonIgnore keeps these state flags out of the serialized license data.
        /// </summary>
        [JsonIgnore] bool IsLocked { get; }

        [JsonIgnore] bool CanHaveModules { get; }
        System.Collections.Generic.IEnumerable<ApplicationModule> Modules { get; }

        void AddModule(ApplicationModule module);
        void RemoveModule(ApplicationModule module);
        bool HasModule(ApplicationModule module);
        void ClearModules();
        /// <summary>
        /// Problems come back in the returned result, so callers inspect its errors.
        /// </summary>
        ValidationResult Validate(string deviceId);
        void Lock();
    }

    public enum LicenseState
    {
        NoLicense = 0,
        Valid = 1,
        ValidityExpired = 2,
        SubscriptionExpired = 3,
        Other = 4
    }

    public enum LicenseEdition
    {
        /// <summary>
        /// Obsolete editions keep values 0–2 and the current ones start at 10, so stored numeric
        /// values never overlap. Description supplies the display text.
        /// </summary>
        [System.ComponentModel.Description("Demo-Legacy")]
        [Obsolete]
        Trail = 0,
        [System.ComponentModel.Description("Base-Legacy")]
        [Obsolete]
        Base = 1,
        [System.ComponentModel.Description("Full-Legacy")]
        [Obsolete]
        Full = 2,

        [System.ComponentModel.Description("Starter")]
        Starter = 10,
        [System.ComponentModel.Description("Inspect")]
        Inspect = 11,
        [System.ComponentModel.Description("Inspect-Access")]
        InspectAccess = 12
    }
}
