using System.ComponentModel;

namespace SyveTor.Shared.Filter;

/// <summary>
/// This is a base interface for filter-sets
/// </summary>
public interface IFilter
{
    /// <summary>
    /// Raised when a filter value changes, so listeners can rerun the search.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// True once any filter value differs from its initial state.
    /// </summary>
    bool IsModified { get; }
}
