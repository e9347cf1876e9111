/*
 * Filter for persons by text, by a set of PersonFilterType flags and by host, blocked and deleted
 * states, with a method that restores the defaults.
 */
namespace SyveTor.Shared.Filter;

public class PersonFilter : BaseFilter
{
    /// <summary>
    /// The default flag set, which ClearFilter restores.
    /// </summary>
    private PersonFilterType _filterType = PersonFilterType.FirstName | PersonFilterType.LastName | PersonFilterType.Company;

    private bool? _canHost;
    private string? _filterText;
    private bool? _isBlocked;
    private bool? _isDeleted;

    public string? FilterText
    {
        get => _filterText;
        set
        {
            if (value == _filterText) return;

            _filterText = value;
            NotifyPropertyChanged();
        }
    }

    public PersonFilterType FilterType
    {
        get => _filterType;
        set
        {
            // XOR toggles the given flags instead of assigning them. From
            // FirstName|LastName|Company, setting Company leaves FirstName|LastName, and setting
            // it again restores all three. There is no equality guard, so every assignment
            // notifies.
            _filterType ^= value;
            NotifyPropertyChanged();
        }
    }

    public bool? IsBlocked
    {
        get => _isBlocked;
        set
        {
            if (value == _isBlocked) return;

            _isBlocked = value;
            NotifyPropertyChanged();
        }
    }

    public bool? IsDeleted
    {
        get => _isDeleted;
        set
        {
            if (value == _isDeleted) return;

            _isDeleted = value;
            NotifyPropertyChanged();
        }
    }

    public bool? CanHost
    {
        get => _canHost;
        set
        {
            if (value == _canHost) return;

            _canHost = value;
            NotifyPropertyChanged();
        }
    }

    public void ClearFilter()
    {
        // Writes the fields directly and raises one notification, whose property name is
        // "ClearFilter" through CallerMemberName, rather than one per field.
        _canHost = null;
        _isBlocked = null;
        _filterText = null;
        _filterType = PersonFilterType.FirstName | PersonFilterType.LastName | PersonFilterType.Company;
        NotifyPropertyChanged();
    }

    /// <summary>
    /// True when text is set or a host or blocked state is chosen.
    /// </summary>
    public override bool IsModified => _filterText != null || _canHost is not null || _isBlocked is not null;
}
