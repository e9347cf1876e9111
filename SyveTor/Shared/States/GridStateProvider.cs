/*
 * Keeps the filter state of each grid for the lifetime of this provider and persists grid layouts
 * in the browser's localStorage. Each layout is stored as JSON under the grid's name. Load, save
 * and reset swallow every exception, so a missing or unreadable layout or a failed JS call just
 * leaves the grid's default layout in place.
 */
using DevExpress.Blazor;

using Microsoft.JSInterop;

using SyveTor.Shared.Filter;

using System.Text.Json;

namespace SyveTor.Shared.States;

public sealed class GridStateProvider(IJSRuntime jsRuntime)
{
    private readonly IJSRuntime _jsRuntime = jsRuntime;

    public SessionGridData CompanyGridData { get; } = new(new CompanyFilter());

    /// <summary>
    /// The event grid starts filtered to one day, and StartDate is taken once, when the provider is
    /// created.
    /// </summary>
    public SessionGridData EventGridData { get; } = new(new EventFilter()
    {
        DateFilterMode = Entities.DateFilterMode.Day,
        StartDate = DateTime.Today,
    });

    /// <summary>
    /// The person grid starts excluding deleted records.
    /// </summary>
    public SessionGridData PersonGridData { get; } = new(new PersonFilter()
    {
        IsDeleted = false,
    });

    public SessionGridData ActivityLogGridData { get; } = new(new ActivityLogFilter());

    public SessionGridData ChangeLogGridData { get; } = new(new ChangeLogFilter());


    public async Task LoadGridLayout(GridPersistentLayoutEventArgs arg, string gridName)
    {
        try
        {
            // When no entry exists getItem yields null, deserializing that throws, and the catch
            // leaves arg.Layout unchanged.
            string layout = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", gridName);
            arg.Layout = JsonSerializer.Deserialize<GridPersistentLayout>(layout);
        }
        catch {}
    }

    public async Task SaveGridLayout(GridPersistentLayoutEventArgs arg, string gridName)
    {
        try
        {
            string layout = JsonSerializer.Serialize(arg.Layout);
            await _jsRuntime.InvokeVoidAsync("localStorage.setItem", gridName, layout);
        }
        catch {}
    }

    public async Task ResetLayout(string gridName)
    {
        try
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", gridName);
            // Reloading the page makes the grid start again without a stored layout.
            await _jsRuntime.InvokeVoidAsync("location.reload");
        }
        catch {}
    }
}

public sealed class SessionGridData
{
    public SessionGridData(IFilter filter)
    {
        Filter = filter;
        // Starts empty; nothing here fills it.
        GridLayout = "";
    }

    public IFilter Filter { get; private set; }

    public string GridLayout { get; set; }
}
