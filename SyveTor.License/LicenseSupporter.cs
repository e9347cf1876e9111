/*
 * Holds the supporting dealer's name, address, city, e-mail and phone number, each writable until
 * Lock, after which every setter throws InvalidOperationException. AppLicense.Lock locks it
 * together with the license, and LicenseValidator requires all five values to be non-empty before
 * that can happen.
 */
using System;

namespace SyveTor.License
{
    public sealed class LicenseSupporter
    {
        /// <summary>
        /// One-way flag that Lock sets and nothing resets.
        /// </summary>
        private bool _isLocked;
        private string _name;
        private string _address;
        private string _city;
        private string _emailAddress;
        private string _phoneNumber;

        /// <summary>
        /// Internal, so outside this assembly the only instances are the ones each AppLicense
        /// exposes.
        /// </summary>
        internal LicenseSupporter()
        {
        }

        public string Name
        {
            get => _name;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _name = value;
            }
        }

        public string Address
        {
            get => _address;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _address = value;
            }
        }

        public string City
        {
            get => _city;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _city = value;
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

        public string PhoneNumber
        {
            get => _phoneNumber;

            set
            {
                if (_isLocked) throw new InvalidOperationException("The license is not changeable.");
                _phoneNumber = value;
            }
        }

        public void Lock()
        {
            _isLocked = true;
        }
    }
}
