/*
 * Base for filter objects: it raises PropertyChanged and leaves each subclass to decide whether
 * its filter differs from the defaults.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyveTor.Shared.Filter;

public abstract class BaseFilter : IFilter
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling member's name, so a property setter calls this with no
    /// argument.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public abstract bool IsModified { get; }
}
