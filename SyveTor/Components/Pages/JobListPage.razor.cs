/*
 * Shows a filterable, paged list of jobs to users in the Admin or Superuser role, built with
 * hand-written render code instead of Razor markup. Five filter editors write into one shared
 * JobFilter through wrapper properties. Each write rebuilds the query through CreateDataSource and
 * asks the captured grid to reload. CreateDataSource wraps a no-tracking query over the jobs
 * table, narrowed by JobRepository.ApplyFilter, in a DevExpress data source, so the grid pages and
 * sorts against the database. One context from the factory lives as long as the component and is
 * released in Dispose.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components.Pages
{
    
    /// <summary>
    /// Only Admin and Superuser may open the page, so the later Admin check separates exactly these
    /// two roles: Admin gets "g" and Superuser keeps "d".
    /// </summary>
    [Authorize(Roles = "Admin,Superuser")]
    [Route("/jobs")]
    public class JobListPage : ComponentBase, IDisposable
    {
        [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        /// <summary>
        /// Created once in OnInitializedAsync and reused by every rebuilt query, because the grid's
        /// data source runs its queries later against this context; disposing it earlier would make
        /// those queries fail.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it stays null until the grid has
        /// rendered once.
        /// </summary>
        private DxGrid _grid;
        /// <summary>
        /// Single filter instance shared by all five binding properties and read again on every
        /// CreateDataSource call; it is only mutated, never replaced.
        /// </summary>
        private readonly JobFilter _jobFilter = new();
        /// <summary>
        /// Standard .NET format strings: "d" is the short date and "g" is the short date plus short
        /// time. For example, a job created at 14:30 shows only its date to a Superuser but its
        /// date and time to an Admin.
        /// </summary>
        private string _dateDisplayFormat = "d";

        // ---------------------------
        // BINDINGS TO JOBFILTER
        // ---------------------------
        private JobType? SelectedJobType
        {
            get => _jobFilter.JobType;
            // Each setter stores the value and reloads at once, so setting both ends of a date
            // range causes two reloads; GridReloadData needs _grid, which is set only after the
            // first render.
            set { _jobFilter.JobType = value; GridReloadData(); }
        }

        private JobStatus? SelectedJobStatus
        {
            get => _jobFilter.JobStatus;
            set { _jobFilter.JobStatus = value; GridReloadData(); }
        }

        private string FilterText
        {
            get => _jobFilter.FilterText;
            set { _jobFilter.FilterText = value; GridReloadData(); }
        }

        private DateTime? SelectedStartDate
        {
            get => _jobFilter.StartDate;
            set { _jobFilter.StartDate = value; GridReloadData(); }
        }

        private DateTime? SelectedEndDate
        {
            get => _jobFilter.EndDate;
            set { _jobFilter.EndDate = value; GridReloadData(); }
        }

        /// <summary>
        /// Built once per component instance and passed as combo box data; the items must expose
        /// the DisplayText and Type members named in BuildRenderTree.
        /// </summary>
        private readonly IList<EnumWrapper<JobStatus>> _jobStatusValues = EnumWrapper<JobStatus>.GetValues(true);
        private readonly IList<EnumWrapper<JobType>> _jobTypeValues = EnumWrapper<JobType>.GetValues(true);

        // ---------------------------
        // INITIALISIERUNG
        // ---------------------------
        protected override async Task OnInitializedAsync()
        {
            // Created before the auth await and before CreateDataSource, which reads _dbContext.
            _dbContext = ContextFactory.CreateDbContext();
            
            // If this call yields, Blazor renders once before the rest of the method runs, with
            // GridDataSource still null and the format still "d"; the render after the task
            // completes picks up both.
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            if (authState.User.IsInRole("Admin"))
                _dateDisplayFormat = "g";
            
            CreateDataSource();
        }

        /// <summary>
        /// Builds a fresh query from the current filter each time; composing an IQueryable returns
        /// a new query, so the previous data source would keep the old filters.
        /// </summary>
        private void CreateDataSource()
        {
            // Start mit DbSet<Job>
            IQueryable<Job> query = _dbContext.Jobs.AsNoTracking();

            // Jetzt können alle Filter angewendet werden
            query = JobRepository.ApplyFilter(query, _jobFilter);

            // DataSource erstellen
            GridDataSource = new GridDevExtremeDataSource<Job>(query);
        }
        
        /// <summary>
        /// Replaced as a whole by CreateDataSource; the grid receives the new instance through its
        /// Data parameter on the next render.
        /// </summary>
        private GridDevExtremeDataSource<Job> GridDataSource { get; set; } 
        /// <summary>
        /// Shared by the filter setters and the toolbar refresh button. The new source is assigned
        /// first, then Reload asks the grid to fetch again; because the callbacks are created with
        /// this page as receiver, the page re-renders afterwards and passes the new source as Data.
        /// </summary>
        private void GridReloadData()
        {
            CreateDataSource();     // wichtig, damit DataSource aktualisiert wird
            _grid.Reload();         // Grid neu laden
        }
        
        private IList<EnumWrapper<JobStatus>> JobStatusValues => _jobStatusValues;
        private IList<EnumWrapper<JobType>> JobTypeValues => _jobTypeValues;
        public void Dispose()
        {
            // Null-conditional because Dispose can run even if OnInitializedAsync never created
            // the context.
            _dbContext?.Dispose();
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
        /// Each nested RenderFragment has its own builder and counts from 0 again, so any new
        /// element needs a number that is unused within its builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");

            builder.OpenComponent<PageHeader>(2);
            builder.AddAttribute(3, "Title", "Jobs");
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12");

            // Filterbereich
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card mb-2");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-2");
            builder.AddMarkupContent(14, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Von</label>");
            // Date, DateChanged and DateExpression together form the manual equivalent of
            // @bind-Date: the editor shows the property value and writes changes back through the
            // setter, which reloads the grid.
            builder.OpenComponent<DxDateEdit<DateTime?>>(15);
            builder.AddAttribute(16, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(17, "Date", SelectedStartDate);
            builder.AddAttribute(18, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => SelectedStartDate = value));
            // The expression identifies the bound property to the editor, as Blazor's input
            // components expect, rather than being used to read the value.
            builder.AddAttribute(19, "DateExpression", (Expression<Func<DateTime?>>)(() => SelectedStartDate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-2");
            builder.AddMarkupContent(22, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Bis</label>");
            builder.OpenComponent<DxDateEdit<DateTime?>>(23);
            builder.AddAttribute(24, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(25, "Date", SelectedEndDate);
            builder.AddAttribute(26, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => SelectedEndDate = value));
            builder.AddAttribute(27, "DateExpression", (Expression<Func<DateTime?>>)(() => SelectedEndDate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col-md-2");
            builder.AddMarkupContent(30, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Typ</label>");
            // The first type argument is the item type of Data and the second the type of Value; a
            // nullable JobType lets the box hold no selection.
            builder.OpenComponent<DxComboBox<EnumWrapper<JobType>, JobType?>>(31);
            // Field names are looked up by name on the EnumWrapper items, so the compiler would
            // not catch a rename of those members.
            builder.AddAttribute(32, "TextFieldName", "DisplayText");
            builder.AddAttribute(33, "ValueFieldName", "Type");
            // Shown while Value is null; clearing the box sets SelectedJobType to null and
            // reloads.
            builder.AddAttribute(34, "NullText", "Alle");
            builder.AddAttribute(35, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(36, "Data", JobTypeValues);
            builder.AddAttribute(37, "Value", SelectedJobType);
            builder.AddAttribute(38, "ValueChanged", EventCallback.Factory.Create<JobType?>(this, value => SelectedJobType = value));
            builder.AddAttribute(39, "ValueExpression", (Expression<Func<JobType?>>)(() => SelectedJobType));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col-md-2");
            builder.AddMarkupContent(42, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Status</label>");
            builder.OpenComponent<DxComboBox<EnumWrapper<JobStatus>, JobStatus?>>(43);
            builder.AddAttribute(44, "TextFieldName", "DisplayText");
            builder.AddAttribute(45, "ValueFieldName", "Type");
            builder.AddAttribute(46, "NullText", "Alle");
            builder.AddAttribute(47, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(48, "Data", JobStatusValues);
            builder.AddAttribute(49, "Value", SelectedJobStatus);
            builder.AddAttribute(50, "ValueChanged", EventCallback.Factory.Create<JobStatus?>(this, value => SelectedJobStatus = value));
            builder.AddAttribute(51, "ValueExpression", (Expression<Func<JobStatus?>>)(() => SelectedJobStatus));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-md-2");
            builder.AddMarkupContent(54, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Suche</label>");
            // Same binding pattern with Text; each TextChanged writes FilterText and triggers a
            // reload.
            builder.OpenComponent<DxTextBox>(55);
            builder.AddAttribute(56, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(57, "Text", FilterText);
            builder.AddAttribute(58, "TextChanged", EventCallback.Factory.Create<string>(this, value => FilterText = value));
            builder.AddAttribute(59, "TextExpression", (Expression<Func<string>>)(() => FilterText));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Toolbar
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "mb-2 d-flex justify-content-between align-items-center");
            builder.OpenComponent<DxToolbar>(62);
            builder.AddAttribute(63, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<DxToolbarItem>(0);
                items.AddAttribute(1, "Text", "");
                items.AddAttribute(2, "Tooltip", "Aktualisieren");
                items.AddAttribute(3, "BeginGroup", true);
                items.AddAttribute(4, "IconCssClass", "fas fa-sync");
                // Reuses GridReloadData, rebuilding the query from the unchanged filter, so the
                // grid picks up jobs added or changed since the last load.
                items.AddAttribute(5, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
                items.AddAttribute(6, "RenderStyle", ButtonRenderStyle.Secondary);
                items.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Grid
            builder.OpenComponent<DxGrid>(65);
            builder.AddAttribute(66, "id", "job-grid");
            // GridDataSource is null until CreateDataSource has run in OnInitializedAsync.
            builder.AddAttribute(67, "Data", GridDataSource);
            builder.AddAttribute(68, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
            builder.AddAttribute(69, "PageSizeSelectorVisible", true);
            builder.AddAttribute(70, "PageSizeSelectorAllRowsItemVisible", false);
            builder.AddAttribute(71, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            // Starts at 20 rows per page; the selector offers ComponentsSettings.DefaultPageSizes
            // and no all-rows item.
            builder.AddAttribute(72, "PageSize", 20);
            builder.AddAttribute(73, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridDataColumn>(0);
                columns.AddAttribute(1, "FieldName", "CreatedAt");
                columns.AddAttribute(2, "Caption", "Start");
                // The default order is newest CreatedAt first, with UpdatedAt descending as the
                // tie-breaker given by SortIndex 1.
                columns.AddAttribute(3, "SortOrder", GridColumnSortOrder.Descending);
                columns.AddAttribute(4, "SortIndex", 0);
                // Read at render time, so it reflects the role check once OnInitializedAsync has
                // completed.
                columns.AddAttribute(5, "DisplayFormat", _dateDisplayFormat);
                columns.AddAttribute(6, "Width", "150px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(7);
                columns.AddAttribute(8, "FieldName", "UpdatedAt");
                columns.AddAttribute(9, "Caption", "Update");
                columns.AddAttribute(10, "SortOrder", GridColumnSortOrder.Descending);
                columns.AddAttribute(11, "SortIndex", 1);
                columns.AddAttribute(12, "DisplayFormat", _dateDisplayFormat);
                columns.AddAttribute(13, "Width", "150px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(14);
                columns.AddAttribute(15, "FieldName", "Type");
                columns.AddAttribute(16, "Caption", "Typ");
                columns.AddAttribute(17, "Width", "150px");
                columns.AddAttribute(18, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    // The pattern match leaves the cell empty when the value is not a JobType,
                    // such as null; the Status column below works the same way.
                    if (context.Value is JobType jobType)
                    {
                        cell.OpenElement(0, "span");
                        cell.AddContent(1, EnumHelper.GetDisplayName(jobType));
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(19);
                columns.AddAttribute(20, "FieldName", "Status");
                columns.AddAttribute(21, "Caption", "Status");
                columns.AddAttribute(22, "Width", "150px");
                columns.AddAttribute(23, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    if (context.Value is JobStatus jobStatus)
                    {
                        cell.OpenElement(0, "span");
                        cell.AddContent(1, EnumHelper.GetDisplayName(jobStatus));
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(24);
                columns.AddAttribute(25, "FieldName", "Information");
                columns.AddAttribute(26, "Caption", "Info");
                columns.CloseComponent();
            }));
            // Placed after the grid's attributes and before CloseComponent, as the builder
            // requires; the captured instance is the one GridReloadData reloads.
            builder.AddComponentReferenceCapture(74, value => _grid = (DxGrid)value);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
