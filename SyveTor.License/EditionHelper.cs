/*
 * Describes each license edition: its default person, event and user quotas, the modules it may
 * hold and the modules it must hold. One shared instance per edition is built at type
 * initialization and looked up through Get, which AppLicense calls whenever its edition changes.
 * The rules come from the private constructor's switch, and both that switch and Get throw on an
 * unknown value, so a new edition needs a case in each.
 */
using System;
using System.Collections.Generic;

namespace SyveTor.License
{
    internal sealed class EditionHelper
    {
        private readonly HashSet<ApplicationModule> _canHaveModules;
        private readonly HashSet<ApplicationModule> _mustHaveModules;

        /// <summary>
        /// These shared instances are never changed after construction, because only the
        /// constructor writes to the private sets.
        /// </summary>
        public static readonly EditionHelper Trail = new EditionHelper(LicenseEdition.Trail);

        public static readonly EditionHelper Base = new EditionHelper(LicenseEdition.Base);

        public static readonly EditionHelper Full = new EditionHelper(LicenseEdition.Full);

        public static readonly EditionHelper Starter = new EditionHelper(LicenseEdition.Starter);

        public static readonly EditionHelper Inspect = new EditionHelper(LicenseEdition.Inspect);

        public static readonly EditionHelper InspectAccess = new EditionHelper(LicenseEdition.InspectAccess);


        /// <summary>
        /// Yields only Starter, Inspect and InspectAccess, in that order; Trail, Base and Full are
        /// reachable through Get or the fields but are not listed here.
        /// </summary>
        public static IEnumerable<EditionHelper> GetAll()
        {
            yield return Starter;
            yield return Inspect;
            yield return InspectAccess;
        }

        /// <summary>
        /// Maps each of the six handled editions to its shared instance, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static EditionHelper Get(LicenseEdition type)
        {
            switch (type)
            {
                case LicenseEdition.Starter:
                    return Starter;
                case LicenseEdition.Inspect:
                    return Inspect;
                case LicenseEdition.InspectAccess:
                    return InspectAccess;
                case LicenseEdition.Trail:
                    return Trail;
                case LicenseEdition.Base:
                    return Base;
                case LicenseEdition.Full:
                    return Full;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }


        public LicenseEdition Type { get; }

        public int DefaultQuantityPersons { get; }

        public int DefaultQuantityEvents { get; }

        public int DefaultQuantityUsers { get; }

        public IEnumerable<ApplicationModule> CanHaveModules => _canHaveModules;

        public IEnumerable<ApplicationModule> MustHaveModules => _mustHaveModules;

        private EditionHelper(LicenseEdition type)
        {
            Type = type;
            _canHaveModules = new HashSet<ApplicationModule>();
            _mustHaveModules = new HashSet<ApplicationModule>();

            switch (type)
            {
                // Trail fills no module set, so CanHaveModule is false for every module and
                // MustHaveModules is empty.
                case LicenseEdition.Trail:
                    DefaultQuantityUsers = 1;
                    DefaultQuantityEvents = 5;
                    DefaultQuantityPersons = 10;
                    break;
                // Base allows three modules and requires none, so all three can be added and
                // removed freely.
                case LicenseEdition.Base:
                    DefaultQuantityUsers = 2;
                    DefaultQuantityEvents = 200;
                    DefaultQuantityPersons = 500;
                    _canHaveModules.Add(ApplicationModule.Notification);
                    _canHaveModules.Add(ApplicationModule.ImportExport);
                    _canHaveModules.Add(ApplicationModule.SafetyInstructionsM);
                    break;
                // Full allows every enum member, taken from Enum.GetValues, and requires three of
                // them, so RemoveModule refuses Notification, ImportExport and
                // SafetyInstructionsM.
                case LicenseEdition.Full:
                    DefaultQuantityUsers = 5;
                    DefaultQuantityEvents = -1;
                    DefaultQuantityPersons = 1000;
                    _mustHaveModules.Add(ApplicationModule.Notification);
                    _mustHaveModules.Add(ApplicationModule.ImportExport);
                    _mustHaveModules.Add(ApplicationModule.SafetyInstructionsM);
                    foreach (ApplicationModule module in Enum.GetValues(typeof(ApplicationModule)))
                        _canHaveModules.Add(module);
                    break;
                // The three editions share one rule set: every module is both allowed and required
                // except CovidCheck, PersonControl and SaltoConnect, which are neither. With 11
                // modules that leaves 8, which ChangeEdition adds and RemoveModule refuses to
                // remove.
                case LicenseEdition.Starter:
                case LicenseEdition.Inspect:
                case LicenseEdition.InspectAccess:
                    DefaultQuantityPersons = -1;
                    DefaultQuantityEvents = -1;
                    DefaultQuantityUsers = -1;
                    foreach (ApplicationModule module in Enum.GetValues(typeof(ApplicationModule)))
                    {
                        _mustHaveModules.Add(module);
                        _canHaveModules.Add(module);
                    }

                    _mustHaveModules.Remove(ApplicationModule.CovidCheck);
                    _mustHaveModules.Remove(ApplicationModule.PersonControl);
                    _mustHaveModules.Remove(ApplicationModule.SaltoConnect);

                    _canHaveModules.Remove(ApplicationModule.CovidCheck);
                    _canHaveModules.Remove(ApplicationModule.PersonControl);
                    _canHaveModules.Remove(ApplicationModule.SaltoConnect);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public bool CanHaveModule(ApplicationModule module)
        {
            return _canHaveModules.Contains(module);
        }

        public bool MustHaveModule(ApplicationModule module)
        {
            return _mustHaveModules.Contains(module);
        }
    }
}
