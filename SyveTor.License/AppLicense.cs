/*
 * Holds the data of one application license and keeps it editable until Lock is called. Every
 * setter, and AddModule and RemoveModule, throws InvalidOperationException once IsLocked is true,
 * and Lock also freezes the nested Holder and Supporter. Choosing an edition swaps in that
 * edition's EditionHelper, which resets the person, event and user quotas to its defaults and
 * trims or fills the module set to fit it. Lock runs LicenseValidator and locks only when every
 * rule passes, while Validate reports the same rules plus a device check without throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FluentValidation;
using SyveTor.License.Validation;

namespace SyveTor.License
{
    public sealed class AppLicense : IAppLicense
    {
        // ReSharper disable MemberCanBePrivate.Global
        private readonly LicenseValidator _validator = new LicenseValidator();
        /// <summary>
        /// The granted modules are kept as a set, so adding a module twice leaves one entry.
        /// </summary>
        private readonly HashSet<ApplicationModule> _modules = new HashSet<ApplicationModule>();

        private string _serialNumber;
        private string _licenseNumber;
        private string _deviceId;
        private string _version;
        private DateTime _createDate;
        private DateTime _expireDate;
        private DateTime _subscriptionDate;
        private LicenseEdition _licenseEdition;
        /// <summary>
        /// Holds the edition rules that AddModule and RemoveModule consult, so it must change
        /// together with _licenseEdition, as ChangeEdition does.
        /// </summary>
        private EditionHelper _editionHelper;

        private int _quantityPersons;
        private int _quantityEvents;
        private int _quantityUsers;
        private int _quantityDevices;


        // ReSharper restore MemberCanBePrivate.Global
        public AppLicense()
        {
            // Serial and license numbers start as fresh GUID strings, so a new license already
            // passes the not-empty rules for both.
            _serialNumber = Guid.NewGuid().ToString();
            _licenseNumber = Guid.NewGuid().ToString();

            _editionHelper = EditionHelper.Get(_licenseEdition);

            _version = Assembly.GetAssembly(typeof(IAppLicense)).GetName().Version.ToString();
            // Creation time is the local current time, while expiry and subscription fall at
            // midnight 30 days ahead; a license created at 15:00 on day 1 of a 31-day month gets
            // 00:00 on day 31.
            CreateDate = DateTime.Now;
            ExpirationDate = DateTime.Today.AddDays(30);
            SubscriptionDate = DateTime.Today.AddDays(30);

            ChangeEdition(LicenseEdition.Starter);
        }


        public string SerialNumber
        {
            get => _serialNumber;

            set
            {
                // Like every setter here, this refuses changes after Lock, and the check runs
                // before the assignment so a locked license keeps its value.
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _serialNumber = value;
            }
        }

        public string LicenseNumber
        {
            get => _licenseNumber;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _licenseNumber = value;
            }
        }

        public string Version
        {
            get => _version;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _version = value;
            }
        }

        public string DeviceId
        {
            get => _deviceId;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _deviceId = value;
            }
        }

        public DateTime CreateDate
        {
            get => _createDate;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _createDate = value;
            }
        }

        public DateTime ExpirationDate
        {
            get => _expireDate;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _expireDate = value;
            }
        }

        public DateTime SubscriptionDate
        {
            get => _subscriptionDate;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _subscriptionDate = value;
            }
        }

        public LicenseEdition Edition
        {
            get => _licenseEdition;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                // Going through ChangeEdition means that setting an edition overwrites the person,
                // event and user quotas and may drop or add modules, so set quotas after the
                // edition, not before.
                ChangeEdition(value);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public int QuantityPersons
        {
            get => _quantityPersons;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _quantityPersons = value;
            }
        }

        public int QuantityEvents
        {
            get => _quantityEvents;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _quantityEvents = value;
            }
        }

        public int QuantityUsers
        {
            get => _quantityUsers;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _quantityUsers = value;
            }
        }

        /// <summary>
        /// ChangeEdition does not touch this value, so the device quota survives an edition change.
        /// </summary>
        public int QuantityDevices
        {
            get => _quantityDevices;

            set
            {
                if (IsLocked) throw new InvalidOperationException("The license is not changeable.");
                _quantityDevices = value;
            }
        }

        /// <summary>
        /// Only Lock sets this, and nothing clears it, so locking is one-way for the instance.
        /// </summary>
        public bool IsLocked { get; private set; }

        public LicenseHolder Holder { get; } = new LicenseHolder();

        public LicenseSupporter Supporter { get; } = new LicenseSupporter();

        /// <summary>
        /// Every edition but Trail qualifies, matching Trail's empty allowed set in EditionHelper.
        /// </summary>
        public bool CanHaveModules => _licenseEdition != LicenseEdition.Trail;

        public IEnumerable<ApplicationModule> Modules => _modules;


        /// <summary>
        /// Returns without touching quotas or modules when the edition is unchanged. Otherwise,
        /// going from Full to Base drops for example SelfRegister, because Base does not allow it,
        /// and adds nothing, since Base requires nothing. Going back to Full adds Notification,
        /// ImportExport and SafetyInstructionsM.
        /// </summary>
        private void ChangeEdition(LicenseEdition licenseEdition)
        {
            if (licenseEdition == _licenseEdition) return; // no change.
            _licenseEdition = licenseEdition;
            _editionHelper = EditionHelper.Get(licenseEdition);

            QuantityPersons = _editionHelper.DefaultQuantityPersons;
            QuantityEvents = _editionHelper.DefaultQuantityEvents;
            QuantityUsers = _editionHelper.DefaultQuantityUsers;

            // The loop runs over a copy because removing from a HashSet while enumerating it
            // throws InvalidOperationException.
            foreach (var m in new List<ApplicationModule>(_modules))
                if (!_editionHelper.CanHaveModule(m))
                    _modules.Remove(m);

            // Required modules are added after the removals; in every edition shown, each required
            // module is also allowed, so none is removed again.
            foreach (var m in _editionHelper.MustHaveModules) _modules.Add(m);
        }


        /// <summary>
        /// Collects every validator failure without throwing, then adds a DeviceId failure when the
        /// edition is not Trail and deviceId differs under invariant-culture comparison. deviceId
        /// must be non-null in that case because Equals is called on it.
        /// </summary>
        public FluentValidation.Results.ValidationResult Validate(string deviceId)
        {
            var baseResult = _validator.Validate(this);
            if (Edition != LicenseEdition.Trail && !deviceId.Equals(DeviceId, StringComparison.InvariantCulture))
                baseResult.Errors.Add(new FluentValidation.Results.ValidationFailure(nameof(DeviceId),
                    "Die Lizenz wurde für eine anderes System ausgestellt.", deviceId));

            return baseResult;
        }


        public void AddModule(ApplicationModule module)
        {
            if (IsLocked) throw new InvalidOperationException("The license is finalized and not changeable.");
            // Modules outside the edition's allowed set are rejected, so a Trail license cannot
            // gain any module.
            if (!_editionHelper.CanHaveModule(module))
                throw new InvalidOperationException($"The specified edition cannot have the module '{module}'.");

            _modules.Add(module);
        }

        public void RemoveModule(ApplicationModule module)
        {
            if (IsLocked) throw new InvalidOperationException("The license is finalized and not changeable.");

            // A module the edition requires cannot be removed, while removing a module that is
            // absent does nothing.
            if (_editionHelper.MustHaveModule(module))
                throw new InvalidOperationException($"The specified edition must have the module '{module}'.");

            _modules.Remove(module);
        }

        public bool HasModule(ApplicationModule module)
        {
            return _modules.Contains(module);
        }

        public void ClearModules()
        {
            _modules.Clear();
        }


        /// <summary>
        /// ValidateAndThrow throws ValidationException on any failure before IsLocked is set,
        /// leaving the license, Holder and Supporter editable. Only a license that passes can be
        /// locked, and LicenseManager.SaveLicense refuses unlocked licenses.
        /// </summary>
        public void Lock()
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            _validator.ValidateAndThrow(this);
            IsLocked = true;
            Holder.Lock();
            Supporter.Lock();
        }
    }
}
