/*
 * Filter for API tokens with one free-text criterion; the setter notifies only on a real change,
 * and IsModified turns true once FilterText is non-null, even an empty string.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter
{
    public class ApiTokenFilter : BaseFilter
    {
        private string _filterText;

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

        public override bool IsModified => _filterText != null;
    }
}
