/*
 * Popup for picking one contact person from a searchable, sortable, paged grid. It opens a
 * database context when initialized and keeps it until Dispose, because the grid's data source is
 * an open query on that context. The query is limited by a fixed PersonFilter: not deleted, not
 * blocked, able to host. Typing in the search box changes only the filter's text, which rebuilds
 * the query and reloads the grid. A parent opens the dialog with Show and gets the selected
 * person, or null on cancel, through OnClose.
 */
using System.Linq.Expressions;
using SyveTor.Data.Repositories;
using Mapster;
using DevExpress.Blazor;
using SyveTor.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public class ContactPersonDialog : ComponentBase, IDisposable
    {
        [Parameter] public EventCallback<PersonListDto> OnClose { get; set; }

        [Inject] private PersonService Repository { get; set; } = null!;
        [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        private object? SelectedItem { get; set; }
        /// <summary>
        /// Null when nothing is selected or when the selected item is not a PersonListDto.
        /// </summary>
        private PersonListDto? SelectedPerson => SelectedItem as PersonListDto;
        private bool ShowModal { get; set; }

        /// <summary>
        /// Setting this reruns the query at once, so each change from the search box triggers a
        /// grid reload.
        /// </summary>
        private string FilterText
        {
            get { return _filter.FilterText; }
            set
            {
                _filter.FilterText = value;
                GridReloadData();
            }
        }

        /// <summary>
        /// Deleted and blocked persons and those who cannot host are excluded for the dialog's
        /// whole lifetime; only FilterText changes.
        /// </summary>
        private readonly PersonFilter _filter = new()
        {
            IsDeleted = false, IsBlocked = false,
            CanHost = true
        };
        /// <summary>
        /// Assigned by the reference capture when the grid renders; GridReloadData needs it to be
        /// set.
        /// </summary>
        DxGrid _grid = null!;
        /// <summary>
        /// Owned by this component: created in OnInitialized and disposed in Dispose. The data
        /// source queries it lazily, so it must outlive every grid load.
        /// </summary>
        private ApplicationDbContext _dbContext = null!;

        private void OnHtmlRowDecoration(DataGridHtmlRowDecorationEventArgs<PersonListDto> args)
        {
            if (args.DataItem.IsDeleted)
            {
                args.Style = "text-decoration: line-through";
            }
        }

        private async Task ModalCancel()
        {
            await OnClose.InvokeAsync(null);
            ShowModal = false;
        }

        /// <summary>
        /// The Ok button is enabled only when SelectedItem is set, but the parent still gets null
        /// if that item is not a PersonListDto.
        /// </summary>
        private async Task ModalOk()
        {
            await OnClose.InvokeAsync(SelectedPerson);
            // The flag is cleared after the callback, so the popup hides on the next render.
            ShowModal = false;
        }

        public void Show()
        {
            ShowModal = true;
            // Show is called by a parent, outside this component's own events, so a render has to
            // be requested explicitly.
            InvokeAsync(StateHasChanged);
        }

        private GridDevExtremeDataSource<PersonListDto> GridDataSource { get; set; } = null!;

        protected override void OnInitialized()
        {
            _dbContext = ContextFactory.CreateDbContext();
            CreateDataSource();
        }

        private void CreateDataSource()
        {
            // Country and Company are included before the filter is applied, and the filtered
            // query is projected below.
            var persons = _dbContext.Persons.Include(p => p.Country)
                .Include(p => p.Company)
                .ApplyFilter(_filter);
            // Mapster projects the query to PersonListDto, and the DevExtreme data source wraps
            // that query, so the grid's paging and sorting run as part of it.
            GridDataSource = new(persons.ProjectToType<PersonListDto>());
        }

        private void GridReloadData()
        {
            // A new data source is built because the filter is read when the query is composed,
            // not when the grid loads.
            CreateDataSource();
            // Reached only through the search box's TextChanged, which fires after the first
            // render, so _grid is set by then.
            _grid.Reload();
        }

        public void Dispose()
        {
            _dbContext.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "CssClass", "");
            builder.AddComponentParameter(2, "HeaderText", "Kontaktperson wählen");
            builder.AddComponentParameter(3, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(4, "ShowFooter", true);
            builder.AddComponentParameter(5, "Visible", ShowModal);
            // Keeps ShowModal in step when the popup changes its own visibility, so the next Show
            // starts from the right state.
            builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => ShowModal = value));
            builder.AddAttribute(7, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "row text-center");
                content.AddAttribute(10, "style", "margin-bottom: 30px");
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "col");
                content.OpenComponent<DxTextBox>(13);
                content.AddComponentParameter(14, "SizeMode", (SizeMode?)SizeMode.Large);
                content.AddComponentParameter(15, "NullText", "Suche");
                content.AddComponentParameter(16, "Text", FilterText);
                content.AddComponentParameter(17, "TextChanged", EventCallback.Factory.Create<string>(this, (string value) => FilterText = value));
                // The expression lets the DevExpress editor identify the bound value, alongside
                // Text and TextChanged.
                content.AddComponentParameter(18, "TextExpression", (Expression<Func<string>>)(() => FilterText));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                content.OpenComponent<DxGrid>(20);
                content.AddComponentParameter(21, "AllowSort", true);
                content.AddComponentParameter(22, "Data", GridDataSource);
                content.AddComponentParameter(23, "CssClass", "va-popup-height");
                content.AddComponentParameter(24, "SelectionMode", GridSelectionMode.Single);
                content.AddComponentParameter(25, "AllowSelectRowByClick", true);
                content.AddComponentParameter(26, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
                content.AddComponentParameter(27, "PageSizeSelectorVisible", true);
                content.AddComponentParameter(28, "PageSizeSelectorAllRowsItemVisible", false);
                content.AddComponentParameter(29, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
                content.AddComponentParameter(30, "PageSize", 20);
                // Two-way binding of the single selection, which the Ok button's Enabled state
                // depends on.
                content.AddComponentParameter(31, "SelectedDataItem", SelectedItem);
                content.AddComponentParameter(32, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, (object value) => SelectedItem = value));
                content.AddAttribute(33, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<DxGridSelectionColumn>(34);
                    columns.AddComponentParameter(35, "Width", "50px");
                    columns.CloseComponent();
                    columns.OpenComponent<DxGridDataColumn>(37);
                    columns.AddComponentParameter(38, "FieldName", "LastName");
                    columns.AddComponentParameter(39, "Caption", "Nachname");
                    // This hidden column exists only to sort: rows are ordered by last name while
                    // the visible Name column shows the full name.
                    columns.AddComponentParameter(40, "SortOrder", GridColumnSortOrder.Ascending);
                    columns.AddComponentParameter(41, "SortIndex", 1);
                    columns.AddComponentParameter(42, "Visible", false);
                    columns.CloseComponent();
                    columns.OpenComponent<DxGridDataColumn>(44);
                    columns.AddComponentParameter(45, "AllowSort", (bool?)false);
                    columns.AddComponentParameter(46, "AllowFilter", (bool?)false);
                    columns.AddComponentParameter(47, "AllowGroup", (bool?)false);
                    columns.AddComponentParameter(48, "Caption", "Name");
                    // The display column has sorting, filtering and grouping turned off, and its
                    // template renders nothing for items that are not PersonListDto.
                    columns.AddAttribute(49, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                    {
                        if (context.DataItem is PersonListDto person)
                        {
                            cell.OpenElement(50, "span");
                            cell.AddAttribute(51, "style", "font-size: 1.5rem");
                            cell.AddContent(52, person.FullName);
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();
                }));
                content.AddComponentReferenceCapture(53, value => _grid = (DxGrid)value);
                content.CloseComponent();
            }));
            builder.AddAttribute(54, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
            {
                footer.OpenComponent<DxButton>(55);
                footer.AddComponentParameter(56, "RenderStyle", ButtonRenderStyle.Primary);
                footer.AddComponentParameter(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalOk));
                footer.AddComponentParameter(58, "Text", "Übernehmen");
                footer.AddComponentParameter(59, "Enabled", SelectedItem != null);
                footer.AddComponentParameter(60, "SizeMode", (SizeMode?)SizeMode.Large);
                footer.CloseComponent();
                footer.OpenComponent<DxButton>(62);
                footer.AddComponentParameter(63, "RenderStyle", ButtonRenderStyle.Secondary);
                footer.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalCancel));
                footer.AddComponentParameter(65, "Text", "Abbruch");
                footer.AddComponentParameter(66, "SizeMode", (SizeMode?)SizeMode.Large);
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
