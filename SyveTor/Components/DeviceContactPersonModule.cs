/*
 * Lets the user choose a host contact person for a device registration from a searchable, paged
 * grid. OnInitialized takes the person model from the cascading process item, opens a database
 * context from the factory and builds a no-tracking query of persons, projected to list DTOs. The
 * persons are filtered to those that are visible in self registration, not deleted, not blocked
 * and allowed to host. Each change of the search text rebuilds that query and reloads the grid
 * through the captured grid reference. The next button writes the selected person into the model
 * and raises ProcessFinished, while abort raises AbortRequested.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Localization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using SyveTor.Shared.Filter;

// ReSharper disable InconsistentlySynchronizedField

namespace SyveTor.Components
{
    public class DeviceContactPersonModule : ComponentBase
    {
        #region Fields

        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree, so it stays null until
        /// the grid has rendered once; GridReloadData depends on that first render.
        /// </summary>
        private DxGrid _grid;

        /// <summary>
        /// Created once per component from the factory in OnInitialized and reused for every
        /// rebuild of the data source.
        /// </summary>
        private ApplicationDbContext _dbContext;

        /// <summary>
        /// The person model owned by the cascading process item; AssignContactPerson writes into
        /// this shared instance, so the parent sees the choice without any copy being returned.
        /// </summary>
        private DevicePersonModel _registerModel;

        #endregion Fields


        #region Cascading Parameters

        /// <summary>
        /// Must be cascaded by an ancestor: OnInitialized reads its model and every localized text
        /// reads its UiCulture, so a missing value throws NullReferenceException.
        /// </summary>
        [CascadingParameter]
        private DeviceProcessItem ProcessItem { get; set; }

        #endregion Cascading Parameters


        #region Parameters

        [Parameter]
        public EventCallback AbortRequested { get; set; }

        [Parameter]
        public EventCallback ProcessFinished { get; set; }

        #endregion Parameters


        #region Inject

        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; }

        [Inject]
        private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

        #endregion Inject
        
        #region Properties

        /// <summary>
        /// Typed as object because the grid's SelectedDataItemChanged callback delivers object; it
        /// also decides whether the next button is enabled.
        /// </summary>
        private object SelectedItem { get; set; }

        /// <summary>
        /// Null when nothing is selected or when the selected item is not a PersonListDto.
        /// </summary>
        private PersonListDto SelectedPerson => SelectedItem as PersonListDto;

        #endregion Properties


        #region Initialize

        /// <summary>
        /// One instance is mutated in place: the constructor sets the fixed criteria and the search
        /// box only changes FilterText, so each rebuilt query keeps the fixed criteria.
        /// </summary>
        private PersonFilter _filter = new();
        
        public DeviceContactPersonModule()
        {
            _filter.IsDeleted = false;
            _filter.IsBlocked = false;
            _filter.CanHost = true;
        }

        /// <summary>
        /// The context must exist before CreateDataSource builds its query, so the order of these
        /// steps matters.
        /// </summary>
        protected override void OnInitialized()
        {
            _registerModel = ProcessItem.PersonModel;
            _dbContext = ContextFactory.CreateDbContext();
            CreateDataSource();
        }

        #endregion Initialize


        #region Methods

        /// <summary>
        /// The setter does not query directly; it schedules GridReloadData through InvokeAsync
        /// without awaiting it, so it returns before the grid reloads.
        /// </summary>
        private string FilterText
        {
            get => _filter.FilterText;
            set
            {
                _filter.FilterText = value;

                InvokeAsync(GridReloadData);
            }
        }


        /// <summary>
        /// Does nothing when no person is selected. It sets both the id and the navigation object
        /// so the model carries both, then notifies the parent.
        /// </summary>
        private async Task AssignContactPerson()
        {
            if (SelectedPerson == null) return;

            _registerModel.ContactPersonId = SelectedPerson.Id;
            _registerModel.ContactPerson = SelectedPerson;
            await ProcessFinished.InvokeAsync();
        }

        #endregion Methods


        #region Grid

        private GridDevExtremeDataSource<PersonListDto> GridDataSource { get; set; }

        /// <summary>
        /// Only builds the query and does not run it: it includes Country and Company, drops
        /// persons hidden from self registration, applies the shared filter through
        /// PersonRepository.ApplyFilter and projects with Mapster. The grid data source receives an
        /// IQueryable, so rows are fetched only when the grid asks for them.
        /// </summary>
        private void CreateDataSource()
        {
            IQueryable<Person> persons = _dbContext.Persons
                .AsNoTracking()
                .Include(p => p.Country)
                .Include(p => p.Company)
                .Where(p => p.InvisibleInSelfRegister == false);

            // apply selected filter
            persons = PersonRepository.ApplyFilter(persons, _filter);

            // A new data source on every call; the grid gets it through its Data parameter when
            // this component renders.
            GridDataSource = new GridDevExtremeDataSource<PersonListDto>(persons.ProjectToType<PersonListDto>());
        }

        /// <summary>
        /// Rebuilds the query so the current filter text takes effect, then asks the grid to fetch
        /// its data again.
        /// </summary>
        private void GridReloadData()
        {
            CreateDataSource();
            _grid.Reload();
        }

        #endregion Grid


        #region Render

        /// <summary>
        /// Hand-written render tree: a DeviceViewContainer holding a header, a search box, the grid
        /// and a footer. The sequence numbers are constants bound to each source position so
        /// Blazor's diff can match frames between renders; a new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DeviceViewContainer>(0);
            builder.AddComponentParameter(1, "CenterContent", true);
            builder.AddComponentParameter(2, "BigLogo", false);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenElement(4, "div");
                container.AddAttribute(5, "class", "container");

                // header
                container.OpenElement(6, "div");
                container.AddAttribute(7, "class", "text-center");
                container.OpenElement(8, "div");
                container.AddAttribute(9, "class", "text-center mt-3 mb-5");
                container.OpenElement(10, "h1");
                // Texts are looked up in the process item's UI culture rather than the thread
                // culture.
                container.AddContent(11, (string)Locale["contact_person", ProcessItem.UiCulture]);
                container.CloseElement();
                container.AddMarkupContent(12, "\r\n                ");
                container.OpenElement(13, "h2");
                container.AddAttribute(14, "class", "mt-2");
                container.AddContent(15, (string)Locale["device_register_contact_person_subtitle", ProcessItem.UiCulture]);
                container.CloseElement();
                container.CloseElement();
                container.CloseElement();
                container.AddMarkupContent(16, "\r\n\r\n        ");

                // search box
                container.OpenElement(17, "div");
                container.AddAttribute(18, "class", "row text-center");
                container.AddAttribute(19, "style", "margin-bottom: 30px");
                container.OpenElement(20, "div");
                container.AddAttribute(21, "class", "col");
                container.OpenComponent<DxTextBox>(22);
                container.AddComponentParameter(23, "SizeMode", (SizeMode?)SizeMode.Large);
                container.AddComponentParameter(24, "NullText", (string)Locale["search", ProcessItem.UiCulture]);
                container.AddComponentParameter(25, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                // OnDelayedInput updates the bound text only after typing pauses, so the
                // FilterText setter and its grid reload run once per pause instead of on every
                // keystroke.
                container.AddComponentParameter(26, "BindValueMode", BindValueMode.OnDelayedInput);
                container.AddComponentParameter(27, "CssClass", "fs-3");
                container.AddComponentParameter(28, "Text", FilterText);
                // Two-way binding: the callback routes through the FilterText setter, which
                // triggers the reload.
                container.AddComponentParameter(29, "TextChanged", EventCallback.Factory.Create<string>(this, (string value) => FilterText = value));
                container.AddComponentParameter(30, "TextExpression", (Expression<Func<string>>)(() => FilterText));
                container.CloseComponent();
                container.CloseElement();
                container.CloseElement();
                container.AddMarkupContent(31, "\r\n\r\n        ");

                // person grid
                container.OpenComponent<DxGrid>(32);
                container.AddComponentParameter(33, "AllowSort", true);
                container.AddComponentParameter(34, "Data", GridDataSource);
                container.AddComponentParameter(35, "SelectionMode", GridSelectionMode.Single);
                container.AddComponentParameter(36, "AllowSelectRowByClick", true);
                container.AddComponentParameter(37, "SizeMode", (SizeMode?)SizeMode.Large);
                container.AddComponentParameter(38, "PagerVisible", true);
                container.AddComponentParameter(39, "PageSize", 5);
                // Single selection by click; the callback stores the item, and the re-render that
                // follows the EventCallback enables the next button.
                container.AddComponentParameter(40, "SelectedDataItem", SelectedItem);
                container.AddComponentParameter(41, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, (object value) => SelectedItem = value));
                container.AddAttribute(42, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<DxGridSelectionColumn>(43);
                    columns.AddComponentParameter(44, "Width", "50px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(45, "\r\n                ");

                    columns.OpenComponent<DxGridDataColumn>(46);
                    // This hidden column exists only to give the grid a default ascending sort by
                    // LastName; the visible name column cannot be sorted.
                    columns.AddComponentParameter(47, "FieldName", "LastName");
                    columns.AddComponentParameter(48, "Caption", (string)Locale["surname", ProcessItem.UiCulture]);
                    columns.AddComponentParameter(49, "SortOrder", GridColumnSortOrder.Ascending);
                    columns.AddComponentParameter(50, "SortIndex", 1);
                    columns.AddComponentParameter(51, "Visible", false);
                    columns.CloseComponent();
                    columns.AddMarkupContent(52, "\r\n                ");

                    columns.OpenComponent<DxGridDataColumn>(53);
                    columns.AddComponentParameter(54, "AllowSort", (bool?)false);
                    columns.AddComponentParameter(55, "AllowGroup", (bool?)false);
                    columns.AddComponentParameter(56, "Caption", (string)Locale["name", ProcessItem.UiCulture]);
                    // The column has no FieldName and only displays FullName in a larger font; a
                    // row whose item is not a PersonListDto gets an empty cell.
                    columns.AddAttribute(57, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                    {
                        if (context.DataItem is PersonListDto person)
                        {
                            cell.OpenElement(58, "span");
                            cell.AddAttribute(59, "style", "font-size: 1.5rem");
                            cell.AddContent(60, person.FullName);
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(61, "\r\n                ");

                    columns.OpenComponent<DxGridDataColumn>(62);
                    columns.AddComponentParameter(63, "FieldName", "Department");
                    columns.AddComponentParameter(64, "Caption", (string)Locale["department", ProcessItem.UiCulture]);
                    columns.AddAttribute(65, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                    {
                        if (context.DataItem is PersonListDto person)
                        {
                            cell.OpenElement(66, "span");
                            cell.AddAttribute(67, "style", "font-size: 1.5rem");
                            cell.AddContent(68, person.Department);
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();
                }));
                // Supplies the _grid reference that GridReloadData calls Reload on.
                container.AddComponentReferenceCapture(69, reference => _grid = (DxGrid)reference);
                container.CloseComponent();
                container.CloseElement();
                container.AddMarkupContent(70, "\r\n\r\n    ");

                // footer buttons
                container.OpenComponent<DeviceFooter>(71);
                container.AddAttribute(72, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<DxButton>(73);
                    footer.AddComponentParameter(74, "CssClass", "device-btn");
                    footer.AddComponentParameter(75, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => AbortRequested.InvokeAsync()));
                    footer.AddComponentParameter(76, "RenderStyle", ButtonRenderStyle.Secondary);
                    footer.AddComponentParameter(77, "SizeMode", (SizeMode?)SizeMode.Large);
                    footer.AddComponentParameter(78, "Text", (string)Locale["abort", ProcessItem.UiCulture]);
                    footer.CloseComponent();
                    footer.AddMarkupContent(79, "\r\n        ");

                    footer.OpenComponent<DxButton>(80);
                    footer.AddComponentParameter(81, "CssClass", "device-btn");
                    footer.AddComponentParameter(82, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AssignContactPerson));
                    footer.AddComponentParameter(83, "RenderStyle", ButtonRenderStyle.Primary);
                    footer.AddComponentParameter(84, "SizeMode", (SizeMode?)SizeMode.Large);
                    footer.AddComponentParameter(85, "Text", (string)Locale["next", ProcessItem.UiCulture]);
                    // Stays disabled until a row is selected, which matches the null check in
                    // AssignContactPerson.
                    footer.AddComponentParameter(86, "Enabled", SelectedItem != null);
                    footer.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion Render
    }
}
