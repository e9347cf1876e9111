/*
 * Holds badge search criteria: external person and badge references, active and reusable flags,
 * and a location id. Each setter stores a value and calls NotifyPropertyChanged with the property
 * name only when the value changes.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter
{
    public class BadgeFilter : BaseFilter
    {
        private string _externalBadgeRef;
        private string _externalPersonRef;
        private bool? _isActive;
        private bool? _isReusable;
        private int? _locationId;

        public string ExternalPersonRef
        {
            get => _externalPersonRef;
            set
            {
                if (_externalPersonRef == value) return;
                _externalPersonRef = value;
                NotifyPropertyChanged("ExternalPersonRef");
            }
        }

        public string ExternalBadgeRef
        {
            get => _externalBadgeRef;
            set
            {
                if (_externalBadgeRef == value) return;
                _externalBadgeRef = value;
                NotifyPropertyChanged("ExternalBadgeRef");
            }
        }

        /// <summary>
        /// Null means the flag is not filtered on. False is a real criterion distinct from null, so
        /// IsActive = false still counts as a modification.
        /// </summary>
        public bool? IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }

        public bool? IsReusable
        {
            get => _isReusable;
            set
            {
                if (_isReusable == value) return;
                _isReusable = value;
                NotifyPropertyChanged("IsReusable");
            }
        }

        public int? LocationId
        {
            get => _locationId;
            set
            {
                if (_locationId == value) return;
                _locationId = value;
                NotifyPropertyChanged("LocationId");
            }
        }

        /// <summary>
        /// Any non-null field marks the filter as modified. HasValue on the nullable flags is the
        /// same test as != null, so an empty reference string or a false flag both count.
        /// </summary>
        public override bool IsModified => _externalBadgeRef != null || _externalPersonRef != null ||
                                           _isActive.HasValue || _isReusable.HasValue || _locationId != null;
    }
}
