/*
 * Filter for presence records by text, an overdue state, a location and an attendee type, each
 * nullable with null as the unset state.
 */
namespace SyveTor.Shared.Filter;

public class PresenceFilter : BaseFilter
{
    private string? _filterText;
    private bool? _isOverdue;
    private int? _locationId;
    private int? _attendeeTypeId;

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
    /// Three states: null when unset, or true or false when chosen.
    /// </summary>
    public bool? IsOverdue
    {
        get => _isOverdue;
        set
        {
            if (_isOverdue == value) return;

            _isOverdue = value;
            NotifyPropertyChanged();
        }
    }

    public int? LocationId
    {
        get => _locationId;
        set
        {
            if (_locationId == value) return;

            _locationId = value;
            NotifyPropertyChanged();
        }
    }

    public int? AttendeeTypeId
    {
        get => _attendeeTypeId;
        set
        {
            if (_attendeeTypeId == value) return;

            _attendeeTypeId = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// True when the text, the overdue state or the location is set.
    /// </summary>
    public override bool IsModified => _filterText != null ||
                                       _isOverdue != null ||
                                       _locationId is not null;
}
