/*
 * Filter for users by name and role, both nullable strings.
 */
namespace SyveTor.Shared.Filter;

public class UserFilter : BaseFilter
{
    private string? _userName;
    private string? _userRole;

    public string? UserName
    {
        get => _userName;
        set
        {
            if (_userName == value) return;

            _userName = value;
            NotifyPropertyChanged();
        }
    }

    public string? UserRole
    {
        get => _userRole;
        set
        {
            if (_userRole == value) return;

            _userRole = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// True when either value is non-null; setting one back to null makes it false again only if
    /// the other is null too.
    /// </summary>
    public override bool IsModified => _userName is not null || _userRole is not null;
}
