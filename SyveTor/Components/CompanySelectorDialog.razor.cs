/*
 * Shows a modal popup in which the user picks one non-deleted company from a sortable, paged grid
 * that can be narrowed by a search text, and reports the choice to the parent through OnClose. The
 * caller opens it with Show(). A second popup hosts a CompanyForm for creating or editing a
 * company. A single database context is created in OnInitialized and held until Dispose. Each grid
 * query is built on that context from the current filter and is rebuilt whenever the filter
 * reports a property change or a form save completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DevExpress.Blazor;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Data;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Events;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SyveTor.Components;

public class CompanySelectorDialog : ComponentBase, IDisposable
{
    [Parameter]
    public EventCallback<SelectCompanyEventArgs> OnClose { get; set; }

    /// <summary>
    /// Used only once, in OnInitialized, to create the context that every grid query of this
    /// component shares.
    /// </summary>
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    /// <summary>
    /// Set by the reference capture in the second popup, so it stays null until that popup's
    /// content has rendered.
    /// </summary>
    private CompanyForm _companyForm;

    /// <summary>
    /// Holds the search criteria read by CreateDataSource: FilterText for a name match and the
    /// nullable IsBlocked for a blocked-state match.
    /// </summary>
    private CompanyFilter _filter = new ();

    /// <summary>
    /// Bound to the first popup's Visible, and written back through its VisibleChanged callback.
    /// </summary>
    private bool ShowModal { get; set; }

    private bool ShowCompanyForm { get; set; } = false;

    private DxGrid _grid;

    /// <summary>
    /// Two-way bound to the grid's SelectedDataItem, which is typed object. CreateNew also replaces
    /// it with a blank DTO.
    /// </summary>
    private object SelectedItem { get; set; }

    /// <summary>
    /// Null when nothing is selected or the selection is not a CompanyListDto.
    /// </summary>
    private CompanyListDto SelectedCompany => SelectedItem as CompanyListDto;

    /// <summary>
    /// Stays null until OnInitialized runs, and CreateDataSource does nothing while it is null.
    /// </summary>
    private ApplicationDbContext _dbContext;
    /// <summary>
    /// Routes the search box text straight into the filter, so typing goes through the filter's
    /// change notification instead of a local field.
    /// </summary>
    string FilterText
    {
        get => _filter.FilterText;
        set => _filter.FilterText = value;
    }

    /// <summary>
    /// Makes a blank DTO the selection so the form popup is given the Id of a fresh CompanyListDto.
    /// This also replaces whatever row was selected in the grid.
    /// </summary>
    private void CreateNew()
    {
        SelectedItem = new CompanyListDto();
        ShowCompanyForm = true;
    }

    /// <summary>
    /// Reports Id 0, no company and false. The callback is awaited before the popup is hidden.
    /// </summary>
    private async Task ModalCancel()
    {
        var args = new SelectCompanyEventArgs(0, null, false);
        await OnClose.InvokeAsync(args);
        ShowModal = false;
    }

    /// <summary>
    /// Reports -1 as the Id when nothing is selected, which differs from the 0 that cancel sends.
    /// Also wired to the grid's row double-click.
    /// </summary>
    private async Task ModalOk()
    {
        var args = new SelectCompanyEventArgs(SelectedCompany?.Id ?? -1, SelectedCompany, true);
        await OnClose.InvokeAsync(args);
        ShowModal = false;
    }

    /// <summary>
    /// Clears the search (which reaches the filter through FilterText), closes any open form popup
    /// and opens the dialog. StateHasChanged is dispatched through InvokeAsync because callers
    /// invoke Show from outside this component's own event handling, and the call is not awaited.
    /// </summary>
    public void Show()
    {
        FilterText = "";
        ShowModal = true;
        ShowCompanyForm = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only opens the form popup. It relies on the Edit toolbar item being disabled while
    /// SelectedItem is null.
    /// </summary>
    private void EditSelected()
    {
        ShowCompanyForm = true;
    }

    private void HandleCancel()
    {
        ShowCompanyForm = false;
    }

    /// <summary>
    /// Saves through the captured form, hides the form popup, and rebuilds the query so the grid
    /// reflects the saved data.
    /// </summary>
    private async Task HandleFormSubmit()
    {
        await _companyForm?.Submit();
        ShowCompanyForm = false;
        GridReloadData();
    }

    /// <summary>
    /// Replaced with a new instance on every CreateDataSource call rather than being modified.
    /// </summary>
    private GridDevExtremeDataSource<CompanyListDto> GridDataSource { get; set; }

    /// <summary>
    /// The context must exist before CreateDataSource runs, or the data source stays null. The
    /// filter subscription comes last and is removed again in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
        _filter.PropertyChanged += FilterOnPropertyChanged;
    }

    /// <summary>
    /// Any filter property change triggers a full query rebuild and grid reload.
    /// </summary>
    private void FilterOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        GridReloadData();
    }


    /// <summary>
    /// Builds a deferred query over non-deleted companies with their Country, projected to
    /// CompanyListDto. The filter conditions are appended, and the query is wrapped for the grid,
    /// which runs it. For example, FilterText "Bau" with IsBlocked true yields only blocked
    /// companies whose names contain "Bau", while an IsBlocked of null leaves the blocked state
    /// unfiltered.
    /// </summary>
    private void CreateDataSource()
    {
        if(_dbContext == null)
            return;

        var query = _dbContext.Companies
            .Include(p=>p.Country)
            .Where(p=>p.IsDeleted == false)
            .ProjectToType<CompanyListDto>();

        // Empty or whitespace-only text, such as "  ", adds no name condition.
        if (!string.IsNullOrWhiteSpace(_filter.FilterText))
        {
            query = query.Where(p => p.Name.Contains(_filter.FilterText));
        }

        if (_filter.IsBlocked.HasValue)
        {
            query = query.Where(p => p.IsBlocked == _filter.IsBlocked);
        }

        GridDataSource = new GridDevExtremeDataSource<CompanyListDto>(query);
    }

    /// <summary>
    /// _grid is null until the grid has rendered once, so before that only the data source is
    /// rebuilt.
    /// </summary>
    private void GridReloadData()
    {
        CreateDataSource();
        _grid?.Reload();
    }

    /// <summary>
    /// Undoes what OnInitialized set up: the filter subscription and the context.
    /// </summary>
    public void Dispose()
    {
        _filter.PropertyChanged -= FilterOnPropertyChanged;
        _dbContext?.Dispose();
    }

    /// <summary>
    /// Renders two sibling popups: the selection dialog and the company form.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "CssClass", "va-Popup");
        builder.AddComponentParameter(2, "HeaderText", "Firma wählen");
        builder.AddComponentParameter(3, "ShowFooter", true);
        builder.AddComponentParameter(4, "CloseOnOutsideClick", false);
        builder.AddComponentParameter(5, "Visible", ShowModal);
        // Keeps ShowModal in step when the popup changes its own visibility.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowModal = value));
        builder.AddComponentParameter(7, "Content", (RenderFragment)(content =>
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "card mb-2");
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "card-body");
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "row");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "col-md-3");
            content.AddMarkupContent(8, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Suche</label>");
            content.OpenComponent<DxTextBox>(9);
            content.AddComponentParameter(10, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            // Text, TextChanged and TextExpression form a two-way binding, so each text change
            // sets FilterText and reloads the grid through the filter.
            content.AddComponentParameter(11, "Text", FilterText);
            content.AddComponentParameter(12, "TextChanged", EventCallback.Factory.Create<string>(this, value => FilterText = value));
            content.AddComponentParameter(13, "TextExpression", (Expression<Func<string>>)(() => FilterText));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "mb-2 d-flex justify-content-between align-items-center");
            content.OpenComponent<DxToolbar>(16);
            content.AddComponentParameter(17, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
            content.AddComponentParameter(18, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<DxToolbarItem>(0);
                toolbar.AddComponentParameter(1, "Text", "Neu");
                toolbar.AddComponentParameter(2, "Tooltip", "Neu");
                toolbar.AddComponentParameter(3, "BeginGroup", true);
                toolbar.AddComponentParameter(4, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CreateNew));
                toolbar.AddComponentParameter(5, "IconCssClass", "fas fa-plus");
                toolbar.AddComponentParameter(6, "RenderStyle", ButtonRenderStyle.Primary);
                toolbar.CloseComponent();

                toolbar.OpenComponent<DxToolbarItem>(7);
                toolbar.AddComponentParameter(8, "Text", "Bearbeiten");
                toolbar.AddComponentParameter(9, "Tooltip", "Bearbeiten");
                toolbar.AddComponentParameter(10, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelected));
                toolbar.AddComponentParameter(11, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddComponentParameter(12, "IconCssClass", "fas fa-pen");
                // Edit is enabled only while a row or a blank new DTO is selected.
                toolbar.AddComponentParameter(13, "Enabled", SelectedItem != null);
                toolbar.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();

            content.OpenComponent<DxGrid>(19);
            content.AddComponentParameter(20, "Data", GridDataSource);
            content.AddComponentParameter(21, "AllowSort", true);
            // A double-click confirms the dialog just like the Übernehmen button.
            content.AddComponentParameter(22, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, ModalOk));
            content.AddComponentParameter(23, "SelectionMode", GridSelectionMode.Single);
            content.AddComponentParameter(24, "AllowSelectRowByClick", true);
            content.AddComponentParameter(25, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
            content.AddComponentParameter(26, "PageSizeSelectorVisible", true);
            content.AddComponentParameter(27, "PageSizeSelectorAllRowsItemVisible", false);
            content.AddComponentParameter(28, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            content.AddComponentParameter(29, "PageSize", 20);
            // Selection is two-way bound so that SelectedItem always mirrors the grid row.
            content.AddComponentParameter(30, "SelectedDataItem", SelectedItem);
            content.AddComponentParameter(31, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, value => SelectedItem = value));
            content.AddComponentParameter(32, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridSelectionColumn>(0);
                columns.AddComponentParameter(1, "Width", "30px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(2);
                columns.AddComponentParameter(3, "Width", "25px");
                // Status icon cell. Deleted wins over blocked, so a company that is both shows
                // only the trash icon.
                columns.AddComponentParameter(4, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    if (context.DataItem is CompanyListDto company)
                    {
                        if (company.IsDeleted)
                        {
                            cell.AddMarkupContent(0, "<span class=\"fas fa-trash-alt\" title=\"Firma gelöscht\" style=\"padding: 2px;\"></span>");
                            return;
                        }
                        if (company.IsBlocked)
                        {
                            cell.AddMarkupContent(1, "<span class=\"fas fa-ban text-warning\" title=\"Firma gesperrt\" style=\"padding: 2px;\"></span>");
                        }
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(5);
                columns.AddComponentParameter(6, "FieldName", "Name");
                // The grid starts sorted ascending by name.
                columns.AddComponentParameter(7, "SortOrder", GridColumnSortOrder.Ascending);
                columns.AddComponentParameter(8, "SortIndex", 1);
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(9);
                columns.AddComponentParameter(10, "FieldName", "ZipCode");
                columns.AddComponentParameter(11, "Caption", "PLZ");
                columns.AddComponentParameter(12, "SortIndex", 1);
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(13);
                columns.AddComponentParameter(14, "FieldName", "City");
                columns.AddComponentParameter(15, "Caption", "Ort");
                columns.CloseComponent();
            }));
            // Captures the grid for GridReloadData's Reload call.
            content.AddComponentReferenceCapture(33, value => _grid = (DxGrid)value);
            content.CloseComponent();
        }));
        builder.AddComponentParameter(8, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenComponent<DxButton>(0);
            footer.AddComponentParameter(1, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalOk));
            footer.AddComponentParameter(3, "Text", "Übernehmen");
            footer.CloseComponent();

            footer.OpenComponent<DxButton>(4);
            footer.AddComponentParameter(5, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalCancel));
            footer.AddComponentParameter(7, "Text", "Abbruch");
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxPopup>(9);
        // Visible has no VisibleChanged binding, so only ShowCompanyForm opens or closes this
        // popup.
        builder.AddComponentParameter(10, "Visible", ShowCompanyForm);
        builder.AddComponentParameter(11, "HeaderText", "Firma");
        builder.AddComponentParameter(12, "CssClass", "va-Popup");
        builder.AddComponentParameter(13, "ShowFooter", true);
        builder.AddComponentParameter(14, "CloseOnOutsideClick", false);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CompanyForm>(0);
            // Loads the selected company into the form, or the blank DTO's Id after CreateNew.
            // ShowButtons is false because this popup's footer provides Save and Cancel.
            content.AddComponentParameter(1, "Id", SelectedCompany.Id);
            content.AddComponentParameter(2, "ShowButtons", false);
            content.AddComponentReferenceCapture(3, value => _companyForm = (CompanyForm)value);
            content.CloseComponent();
        }));
        builder.AddComponentParameter(16, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenComponent<DxButton>(0);
            footer.AddComponentParameter(1, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(2, "Text", "Speichern");
            footer.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFormSubmit));
            footer.CloseComponent();

            footer.OpenComponent<DxButton>(4);
            footer.AddComponentParameter(5, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(6, "Text", "Abbrechen");
            // Closes the form without saving, just as HandleCancel does.
            footer.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowCompanyForm = false));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
