/*
 * Shows the activity log page at /archive: a header, a filter box and a grid, with the filter box
 * and the grid bound to the same filter object taken from the injected GridStateProvider. The page
 * subscribes to that filter's PropertyChanged in OnInitialized and unsubscribes in Dispose. In
 * between, each filter change makes the grid reload through the reference captured during
 * rendering.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Permissions;
using SyveTor.Shared.States;

namespace SyveTor.Components.Pages;

[Authorize(Policy = nameof(PermissionConstants.CanViewActivityLogPage))]
[Route("/archive")]
public class ActivityLogPage : ComponentBase, IDisposable
{
    private ActivityLogGrid _list = null!;

    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

    [Inject]
    private GridStateProvider GridStateProvider { get; set; } = null!;

    /// <summary>
    /// The filter is read from the provider on every access, so OnInitialized and Dispose only pair
    /// up if the provider returns the same filter instance both times.
    /// </summary>
    private ActivityLogFilter Filter => (ActivityLogFilter) GridStateProvider
        .ActivityLogGridData.Filter;

    private const string STORAGE_ITEM_NAME = "ActivityLogListFilter";

    public void Dispose()
    {
        Filter.PropertyChanged -= OnFilterChange;
    }

    protected override void OnInitialized()
    {
        Filter.PropertyChanged += OnFilterChange;
    }

    private void OnFilterChange(object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // The grid reference is only captured once the component has rendered, so a filter change
        // before then is ignored rather than throwing.
        _list?.GridReloadData();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", "Aktions-Protokoll");
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n\r\n");

        builder.OpenComponent<ActivityLogFilterBox>(3);
        builder.AddComponentParameter(4, "Filter", Filter);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n");

        builder.OpenComponent<ActivityLogGrid>(6);
        builder.AddComponentParameter(7, "Filter", Filter);
        builder.AddComponentReferenceCapture(8, value => _list = (ActivityLogGrid) value);
        builder.CloseComponent();
    }
}
