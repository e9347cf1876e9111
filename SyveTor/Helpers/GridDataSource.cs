/*
 * Wraps a DevExpress grid data source over an IQueryable so that failures in counting or fetching
 * never reach the grid. Both overrides delegate to the base class and turn any exception into an
 * empty answer: 0 rows or an empty list. Cancellations are dropped silently, and other errors are
 * logged when a logger was supplied. A successful count is also cached in Rows.
 */
using DevExpress.Blazor;
using Microsoft.Extensions.Logging;
using System.Collections;

namespace SyveTor.Helpers;

internal static class ComponentsSettings
{
    /// <summary>
    /// Six page-size choices for grid pagers, from 10 to 150 rows.
    /// </summary>
    public static readonly int[] DefaultPageSizes = [10, 20, 40, 60, 100, 150];
}

public class GridDataSource<T>(IQueryable<T> source, ILogger? logger = null) : GridDevExtremeDataSource<T>(source)
{
    private readonly ILogger? _logger = logger;

    /// <summary>
    /// Holds the last successful count; a failed or cancelled count returns 0 but leaves the
    /// previous value here.
    /// </summary>
    public int Rows { get; private set; }

    public override async Task<int> GetItemCountAsync(GridCustomDataSourceCountOptions options, CancellationToken cancellationToken)
    {
        try
        {
            Rows = await base.GetItemCountAsync(options, cancellationToken);
            return Rows;
        }
        // short cut on task cancellations, no need to log these cases
        catch(TaskCanceledException) {}
        catch (OperationCanceledException) {}
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Exception while counting data for DxGrid.");
        }

        // Reached only on cancellation or error, so the grid shows no rows instead of failing.
        return 0;
    }

    public override async Task<IList> GetItemsAsync(GridCustomDataSourceItemsOptions options, CancellationToken cancellationToken)
    {
        try
        {
            return await base.GetItemsAsync(options, cancellationToken);
        }
        // short cut on task cancellations, no need to log these cases
        catch(TaskCanceledException) {}
        catch (OperationCanceledException) {}
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Exception while fetching data for DxGrid.");
        }

        // A fresh empty list keeps the grid rendering an empty page after a failed fetch.
        return new List<T>();
    }
}
