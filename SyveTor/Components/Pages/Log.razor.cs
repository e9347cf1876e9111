/*
 * Admin-only page that lists log entries from the database in a DevExpress grid, with the render
 * tree built by hand in code. OnInitialized opens one DbContext that lives as long as the
 * component and backs an instant-feedback data source, which the grid queries as needed. Dispose
 * releases both. The toolbar offers a reload, a cleanup that deletes entries from 30 or more days
 * back, and a delayed search box that shares SearchText with the grid's own search. Clicking a
 * level badge filters the grid to that level, and expanding a row shows its source, message and
 * exception.
 */
using DevExpress.Blazor;
using DevExpress.Data.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyveTor.Components.Shared;
using SyveTor.Data;

namespace SyveTor.Components.Pages
{
    [Authorize(Roles = "Admin")]
    [Route("/Log")]
    public partial class Log : ComponentBase, IDisposable
    {
        [Inject]
        private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

        [Inject]
        private ILogger<Log> Logger { get; set; }

        /// <summary>
        /// Null until OnInitialized, which runs before the first render, so the grid always
        /// receives a created source.
        /// </summary>
        private EntityInstantFeedbackSource DataSource { get; set; }

        /// <summary>
        /// Kept open for the component's lifetime because the data source queries Context.Log
        /// whenever the grid needs rows. ClearLog also uses it.
        /// </summary>
        private ApplicationDbContext Context { get; set; }

        /// <summary>
        /// Set by the reference capture after the first render. Toolbar clicks, badge clicks and
        /// ClearLog rely on it being assigned by then.
        /// </summary>
        private IGrid Grid { get; set; }

        /// <summary>
        /// Written by both the grid's SearchTextChanged and the text box's TextChanged, so
        /// whichever changes it, the next render passes the same value to both.
        /// </summary>
        private string SearchText { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals and must stay stable between renders for diffing.
        /// The nested fragments use their own increasing ranges: 11–40 for the toolbar, 42–63 for
        /// the columns, 54–58 for the level cell and 65–66 for the detail row.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", "Log");
            builder.CloseComponent();

            builder.OpenComponent<DxGrid>(3);
            builder.AddComponentParameter(4, "Data", DataSource);
            builder.AddComponentParameter(5, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
            builder.AddComponentParameter(6, "TextWrapEnabled", false);
            builder.AddComponentParameter(7, "PageSize", 20);
            builder.AddComponentParameter(8, "SearchText", SearchText);
            builder.AddComponentParameter(9, "SearchTextChanged", EventCallback.Factory.Create<string>(this, value => SearchText = value));
            builder.AddAttribute(10, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)RenderToolbar);
            builder.AddAttribute(41, "Columns", (RenderFragment)RenderColumns);
            // Wraps the row context in a fragment so RenderDetailRow receives both its builder and
            // the row.
            builder.AddAttribute(64, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)(context => detailBuilder => RenderDetailRow(detailBuilder, context)));
            builder.AddComponentReferenceCapture(74, value => Grid = (DxGrid)value);
            builder.CloseComponent();
        }

        private RenderFragment RenderToolbar(GridToolbarTemplateContext context) => toolbar =>
        {
            toolbar.OpenComponent<DxToolbar>(11);
            toolbar.AddAttribute(12, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<DxToolbarItem>(13);
                items.AddComponentParameter(14, "Tooltip", "Aktualisieren");
                items.AddComponentParameter(15, "IconCssClass", "fas fa-sync");
                // Makes the grid re-query through DataSource, picking up new entries.
                items.AddComponentParameter(16, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => Grid.Reload()));
                items.CloseComponent();

                items.OpenComponent<DxToolbarItem>(18);
                items.AddComponentParameter(19, "Text", "Aufräumen");
                items.AddComponentParameter(20, "Tooltip", "Log-Einträge älter als 30 Tage löschen.");
                items.AddComponentParameter(21, "IconCssClass", "fas fa-trash");
                // ClearLog sets this to false and the shown code never sets it back, so cleanup
                // runs once per page instance.
                items.AddComponentParameter(22, "Enabled", CleanUpBtnEnabled);
                items.AddComponentParameter(23, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => ClearLog()));
                items.CloseComponent();

                items.OpenComponent<DxToolbarItem>(25);
                items.AddComponentParameter(26, "BeginGroup", true);
                items.AddComponentParameter(27, "Alignment", ToolbarItemAlignment.Right);
                items.AddAttribute(28, "Template", (RenderFragment<IToolbarItemInfo>)(_ => RenderSearchBox));
                items.CloseComponent();
            }));
            toolbar.CloseComponent();
        };

        private void RenderSearchBox(RenderTreeBuilder search)
        {
            search.OpenComponent<DxTextBox>(29);
            // With OnDelayedInput and a 1000 ms delay, SearchText updates one second after typing
            // stops. It then reaches the grid through its SearchText parameter on the next render.
            search.AddComponentParameter(30, "BindValueMode", BindValueMode.OnDelayedInput);
            search.AddComponentParameter(31, "InputDelay", (int?)1000);
            search.AddComponentParameter(32, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            search.AddComponentParameter(33, "NullText", "Suche");
            search.AddComponentParameter(34, "Text", SearchText);
            search.AddComponentParameter(35, "TextChanged", EventCallback.Factory.Create<string>(this, value => SearchText = value));
            search.AddComponentParameter(36, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => SearchText));
            search.AddAttribute(37, "Buttons", (RenderFragment)(buttons =>
            {
                // Has no click handler. Searching happens only through the delayed input.
                buttons.OpenComponent<DxEditorButton>(38);
                buttons.AddComponentParameter(39, "IconCssClass", "fas fa-search");
                buttons.AddComponentParameter(40, "Tooltip", "Suchen");
                buttons.CloseComponent();
            }));
            search.CloseComponent();
        }

        private void RenderDetailRow(RenderTreeBuilder detail, GridDetailRowTemplateContext context)
        {
            // Relies on the grid's rows coming from Context.Log.
            var entry = (SyveTor.Shared.Entities.LogEntry)context.DataItem;
            detail.OpenElement(65, "pre");
            // Inside a pre element the three fields keep their line breaks. A null exception
            // yields an empty last line.
            detail.AddContent(66, $"{entry.SourceContext}\n{entry.Message}\n{entry.Exception}");
            detail.CloseElement();
        }

        private void RenderColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<DxGridDataColumn>(42);
            columns.AddComponentParameter(43, "FieldName", "Timestamp");
            // Sorts the newest entries first by default.
            columns.AddComponentParameter(44, "SortOrder", GridColumnSortOrder.Descending);
            columns.AddComponentParameter(45, "SortIndex", 0);
            columns.AddComponentParameter(46, "Width", "170px");
            columns.AddComponentParameter(47, "DisplayFormat", "dd.MM.yy HH:mm:ss.fff");
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(49);
            columns.AddComponentParameter(50, "FieldName", "Level");
            columns.AddComponentParameter(51, "AllowSort", (bool?)false);
            columns.AddComponentParameter(52, "Width", "130px");
            columns.AddAttribute(53, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)RenderLevelCell);
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(60);
            columns.AddComponentParameter(61, "FieldName", "Message");
            columns.AddComponentParameter(62, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Never);
            columns.AddComponentParameter(63, "AllowSort", (bool?)false);
            columns.CloseComponent();
        }

        private RenderFragment RenderLevelCell(GridDataColumnCellDisplayTemplateContext context) => cell =>
        {
            // A null or non-string value leaves the cell empty.
            if (context.Value is not string level)
                return;

            // Maps the level to a Bootstrap colour suffix. For example, "Warning" gives the class
            // text-bg-warning, and any unlisted level, such as "Information", gives text-bg-info.
            var badge = level switch
            {
                "Error" => "danger",
                "Warning" => "warning",
                "Debug" => "secondary",
                _ => "info"
            };

            cell.OpenElement(54, "span");
            cell.AddAttribute(55, "style", "cursor: pointer");
            cell.AddAttribute(56, "class", "badge text-bg-" + badge);
            cell.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => FilterByLevel(level)));
            cell.AddContent(58, level);
            cell.CloseElement();
        };

        protected override void OnInitialized()
        {
            this.Context = ContextFactory.CreateDbContext();
            // The data source calls this back whenever it needs a query. It gets Context.Log keyed
            // by Id, so filtering, sorting and paging run in the database.
            DataSource = new EntityInstantFeedbackSource((GetQueryableEventArgs e) =>
            {
                e.KeyExpression = "Id";
                e.QueryableSource = Context.Log;
            });
        }

        public void Dispose()
        {
            // Disposes the data source before the context it queries.
            this.DataSource?.Dispose();
            this.Context?.Dispose();
        }

        private void FilterByLevel(string level)
        {
            // Replaces any existing filter on the Level column with an equality test on the
            // clicked level.
            Grid.SetFieldFilterCriteria("Level", new DevExpress.Data.Filtering.BinaryOperator("Level", level, DevExpress.Data.Filtering.BinaryOperatorType.Equal));
        }

        private bool CleanUpBtnEnabled { get; set; } = true;

        private async Task ClearLog()
        {
            CleanUpBtnEnabled = false;
            // DateDiffDay counts calendar-day boundaries between the timestamp and midnight today,
            // so time of day is ignored. An entry from any hour of the day 30 days before today is
            // deleted. ExecuteDeleteAsync issues one DELETE in the database without loading the
            // rows.
            var deletedCount = await Context.Log.Where(p => EF.Functions.DateDiffDay(p.Timestamp, DateTime.Today) >= 30).ExecuteDeleteAsync();

            // Records the deleted count, then reloads the grid so removed rows disappear.
            Logger.LogWarning("Log was trimmed. {0} entries where deleted.", deletedCount);
            Grid.Reload();
        }
    }
}
