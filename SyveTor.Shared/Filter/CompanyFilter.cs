/*
 * Holds company search criteria: free text, a blocked flag and a search mode in FilterType that
 * starts as Name. IsModified looks only at the text and the blocked flag, so FilterType never
 * makes the filter count as modified.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter
{
    public class
        CompanyFilter : BaseFilter
    {
        private string _filterText;
        private bool? _isBlocked;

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

        private CompanyFilterType _filterType = CompanyFilterType.Name;

        public CompanyFilterType FilterType
        {
            get => _filterType;
            set
            {
                _filterType ^= value;
                NotifyPropertyChanged("FilterType");
            }
        }

        public bool? IsBlocked
        {
            get => _isBlocked;
            set
            {
                if (_isBlocked == value) return;
                _isBlocked = value;
                NotifyPropertyChanged("IsBlocked");
            }
        }

        /// <summary>
        /// Resets the text and the blocked flag through their fields, not the setters, so no
        /// FilterText or IsBlocked notification is sent. A single ClearFilter notification is
        /// raised instead, and FilterType keeps its value.
        /// </summary>
        public void ClearFilter()
        {
            _isBlocked = null;
            _filterText = null;
            NotifyPropertyChanged("ClearFilter");
        }

        public override bool IsModified => _filterText != null || _isBlocked.HasValue;
    }
}
