using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace SyveTor.Components;

/// <summary>
/// Base class for selector components like select person type, access level, etc.
/// </summary>
public abstract class BaseSelector<T> : ComponentBase
{
    /// <summary>
    /// Null until the first load in OnInitializedAsync completes; the markup may render before
    /// that.
    /// </summary>
    protected IEnumerable<T> Items = default!;

    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }
    [Parameter] public DropDownDirection DropDownDirection { get; set; } = DropDownDirection.Auto;
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string? InputId { get; set; }
    [Parameter] public bool ReadOnly { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await RefreshData();
    }

    /// <summary>
    /// Derived classes call this or assign Items themselves when their filter parameters change.
    /// </summary>
    protected async Task RefreshData()
    {
        Items = await LoadData();
    }

    /// <summary>
    /// Query to load data for dropdown
    /// </summary>
    protected abstract Task<IEnumerable<T>> LoadData(CancellationToken ct = default);
}
