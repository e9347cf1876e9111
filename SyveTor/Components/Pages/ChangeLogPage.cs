/*
 * Shows the change log page at /changelog inside a row div: a header, a filter box and a grid,
 * with the filter box and the grid sharing one filter object from the injected GridStateProvider.
 * The handler added to the filter's PropertyChanged in OnInitialized and removed in Dispose ties
 * the grid's reloads to filter edits for the page's lifetime.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Permissions;
using SyveTor.Shared.States;
using System.ComponentModel;

namespace SyveTor.Components.Pages;

[Authorize(Policy = nameof(PermissionConstants.CanViewChangelogPage))]
[Route("/changelog")]
public class ChangeLogPage : ComponentBase, IDisposable
{
    [Inject]
    private GridStateProvider GridStateProvider { get; set; } = null!;

    private ChangeLogGrid _list = null!;

    /// <summary>
    /// The filter is fetched anew on each access, so subscribe and unsubscribe only match if the
    /// provider hands back the same filter instance.
    /// </summary>
    private ChangeLogFilter Filter => (ChangeLogFilter) GridStateProvider
        .ChangeLogGridData.Filter;
    
    protected override void OnInitialized()
    {
        Filter.PropertyChanged += OnFilterChange;
    }

    public void Dispose()
    {
        Filter.PropertyChanged -= OnFilterChange; 
    }

    private void OnFilterChange(object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // _list is set by the reference capture after rendering, hence the null check for changes
        // that arrive earlier.
        _list?.GridReloadData();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", "Änderungs-Protokoll");
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n    \r\n    ");

        builder.OpenComponent<ChangeLogFilterBox>(5);
        builder.AddComponentParameter(6, "Filter", Filter);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n    ");

        builder.OpenComponent<ChangeLogGrid>(8);
        builder.AddComponentParameter(9, "Filter", Filter);
        builder.AddComponentReferenceCapture(10, value => _list = (ChangeLogGrid) value);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
