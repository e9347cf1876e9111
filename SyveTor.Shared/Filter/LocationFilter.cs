/*
 * Filter for locations by client and free text.
 */
namespace SyveTor.Shared.Filter;

public class LocationFilter : BaseFilter
{
    private int? _clientId;
    private string? _filterText;

    public int? ClientId
    {
        get => _clientId;
        set
        {
            if (_clientId == value) return;

            _clientId = value;
            NotifyPropertyChanged();
        }
    }

    public string? FilterText
    {
        get => _filterText;
        set
        {
            if (_filterText == value) return;

            _filterText = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Any non-null text counts, even whitespace, and so does any client id, including 0.
    /// </summary>
    public override bool IsModified => _filterText != null || _clientId.HasValue;
}
