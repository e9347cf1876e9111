/*
 * Holds the licensee's company name and e-mail, writable until Lock, after which both setters
 * throw InvalidOperationException. AppLicense.Lock calls Lock, and nothing unlocks it.
 */
using System;

namespace SyveTor.License
{
    public sealed class LicenseHolder
    {
        private bool _isLocked;
        private string _companyName;
        private string _emailAddress;

        /// <summary>
        /// The internal constructor limits creation to this assembly, where AppLicense's Holder
        /// property creates the instance.
        /// </summary>
        internal LicenseHolder()
        {
        }

        public string CompanyName
        {
            get => _companyName;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _companyName = value;
            }
        }

        public string EmailAddress
        {
            get => _emailAddress;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _emailAddress = value;
            }
        }

        public void Lock()
        {
            _isLocked = true;
        }
    }
}
