/*
 * Holds device search criteria: free text, a device role and a location id, each calling
 * NotifyPropertyChanged only when its value changes.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter
{
    public class DeviceFilter : BaseFilter
    {
        private string _filterText;
        private DeviceRole? _role;
        private int? _location;

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (_filterText == value) return;
                _filterText = value;
                NotifyPropertyChanged("FilterText");
            }
        }

        public DeviceRole? Role
        {
            get => _role;
            set
            {
                if (_role == value) return;
                _role = value;
                NotifyPropertyChanged("Role");
            }
        }

        /// <summary>
        /// Exposed as LocationId but stored in _location; the notification uses the public name,
        /// and IsModified checks that same field.
        /// </summary>
        public int? LocationId
        {
            get => _location;
            set
            {
                if (_location == value) return;
                _location = value;
                NotifyPropertyChanged("LocationId");
            }
        }

        /// <summary>
        /// An empty FilterText counts as set here, as does any role value.
        /// </summary>
        public override bool IsModified => _filterText != null || _role != null || _location != null;
    }
}
