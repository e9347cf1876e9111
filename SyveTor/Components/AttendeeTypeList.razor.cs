/*
 * Lists attendee types in a paged, single-selection grid with toolbar actions to create, edit and
 * delete a type. The component owns one ApplicationDbContext for its lifetime, created in
 * OnInitialized and disposed in Dispose; the grid reads through a non-tracking query wrapped in
 * GridDevExtremeDataSource, and deletes go through the same context. Creating and editing navigate
 * to the edit route, while deleting opens a RequestDialog whose OnClose result decides whether the
 * selected type is removed, after which the data source is rebuilt and the grid reloaded. Default
 * types cannot be deleted here because the delete button is disabled for them.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Components.Shared;

namespace SyveTor.Components;

public class AttendeeTypeList : ComponentBase, IDisposable
{
    /// <summary>
    /// Both component references are captured during rendering and are null until the first render
    /// completes.
    /// </summary>
    private RequestDialog _deleteDialog;
    private DxGrid _grid;

    /// <summary>
    /// One context per component instance, used for the grid query and for deletes, and disposed
    /// together with the component.
    /// </summary>
    private ApplicationDbContext _dbContext;

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
    [Inject] private ToastService Toaster { get; set; }

    /// <summary>
    /// Bound two-way to the grid's SelectedDataItem and null while nothing is selected;
    /// SelectedType is then null as well.
    /// </summary>
    private object SelectedItem { get; set; } 
    private AttendeeType SelectedType => SelectedItem as AttendeeType;
    private GridDevExtremeDataSource<AttendeeType> GridDataSource { get; set; }

    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();

        CreateDataSource();
    }

    /// <summary>
    /// A false result means the dialog was cancelled and nothing changes. If saving fails, the
    /// change tracker is cleared so the failed Remove is not saved again by a later
    /// SaveChangesAsync, and the message is shown as a toast; the finally block reloads the grid in
    /// both cases.
    /// </summary>
    private async Task OnCloseDeleteRequest(bool submit)
    {
        if (!submit) 
            return;

        try
        {
            _dbContext.Remove(SelectedType);
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _dbContext.ChangeTracker.Clear();
            Toaster.ShowError(e.Message);
        }
        finally
        {
            GridReloadData();
        }
    }

    /// <summary>
    /// Shared by the toolbar button and the grid's double click; with no selection it does nothing,
    /// otherwise it opens the edit route for the selected type's Id.
    /// </summary>
    private void EditSelected()
    {
        if (SelectedItem is null)
            return;

        NavigationManager.NavigateTo($"/edit/type/{SelectedType.Id}");
    }

    /// <summary>
    /// AsNoTracking keeps the listed types out of the change tracker, so the entity later given to
    /// Remove is the grid's detached instance, which EF Core attaches in the Deleted state.
    /// </summary>
    private void CreateDataSource()
    {
        var query = _dbContext.AttendeeTypes.AsNoTracking();
        GridDataSource = new GridDevExtremeDataSource<AttendeeType>(query);
    }

    /// <summary>
    /// Rebuilds the data source from a new query before asking the grid to reload; it relies on
    /// _grid having been captured.
    /// </summary>
    private void GridReloadData()
    {
        CreateDataSource();
        _grid.Reload();
    }

    /// <summary>
    /// Releases the context created in OnInitialized.
    /// </summary>
    public void Dispose()
    {
        _dbContext.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #pragma warning disable BL0006
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-2");
        __builder.OpenComponent<DxToolbar>(2);
        __builder.AddComponentParameter(3, "ItemRenderStyleMode", ToolbarRenderStyleMode.Plain);
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DxToolbarItem>(5);
            __builder2.AddComponentParameter(6, "Text", "Neu");
            __builder2.AddComponentParameter(7, "Tooltip", "Neu");
            __builder2.AddComponentParameter(8, "BeginGroup", true);
            // Navigates to the edit route without an id, which is how a new type is started.
            __builder2.AddComponentParameter(9, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => NavigationManager.NavigateTo("/edit/type/")));
            __builder2.AddComponentParameter(10, "RenderStyle", ButtonRenderStyle.Primary);
            __builder2.AddComponentParameter(11, "IconCssClass", "fas fa-plus");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(12, "\r\n\r\n        ");
            __builder2.OpenComponent<DxToolbarItem>(13);
            __builder2.AddComponentParameter(14, "Text", "Bearbeiten");
            __builder2.AddComponentParameter(15, "Tooltip", "Bearbeiten");
            __builder2.AddComponentParameter(16, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelected));
            __builder2.AddComponentParameter(17, "Enabled", SelectedItem != null);
            __builder2.AddComponentParameter(18, "IconCssClass", "fas fa-pen");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n\r\n        ");
            __builder2.OpenComponent<DxToolbarItem>(20);
            __builder2.AddComponentParameter(21, "Text", "Löschen");
            __builder2.AddComponentParameter(22, "Tooltip", "Löschen");
            __builder2.AddComponentParameter(23, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => _deleteDialog.Show()));
            // The pattern is false when nothing is selected, so deletion needs a selected type
            // that is not the default. Example: with the default type selected, Bearbeiten stays
            // enabled but Löschen is disabled.
            var canDelete = SelectedType is { IsDefault: false };
            __builder2.AddComponentParameter(24, "Enabled", canDelete);
            __builder2.AddComponentParameter(25, "IconCssClass", "fas fa-trash");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\r\n\r\n\r\n");

        // Shows 5 rows per page with the page size selector and its all-rows item hidden.
        __builder.OpenComponent<DxGrid>(27);
        __builder.AddComponentParameter(28, "Data", GridDataSource);
        __builder.AddComponentParameter(29, "SelectionMode", GridSelectionMode.Single);
        __builder.AddComponentParameter(30, "AllowSelectRowByClick", true);
        __builder.AddComponentParameter(31, "AllowSort", true);
        __builder.AddComponentParameter(32, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, EditSelected));
        __builder.AddComponentParameter(33, "PageSizeSelectorVisible", false);
        __builder.AddComponentParameter(34, "PageSizeSelectorAllRowsItemVisible", false);
        __builder.AddComponentParameter(35, "PageSize", 5);
        // Two-way binding of the single selected row to SelectedItem, which drives the toolbar's
        // Enabled states.
        __builder.AddComponentParameter(36, "SelectedDataItem", SelectedItem);
        __builder.AddComponentParameter(37, "SelectedDataItemChanged", EventCallback.Factory.CreateInferred<object>(this, __value => SelectedItem = __value, SelectedItem));
        __builder.AddAttribute(38, "Columns", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DxGridSelectionColumn>(39);
            __builder2.AddComponentParameter(40, "Width", "30px");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(41, "\r\n        ");
            __builder2.OpenComponent<DxGridDataColumn>(42);
            __builder2.AddComponentParameter(43, "Width", "30px");
            __builder2.AddComponentParameter(44, "TextAlignment", GridTextAlignment.Center);
            // Status icon column: default types get one icon and blocked types another; a type
            // that is both shows only the default icon because that branch is checked first, and
            // other types leave the cell empty.
            __builder2.AddAttribute(45, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)((context) => (__builder3) => {
                var type = context.DataItem as AttendeeType;
                if (type is { IsDefault: true })
                {
                    __builder3.AddMarkupContent(46, "<span class=\"fas fa-dot-circle text-info pl-1\" title=\"Standard Besuchertyp\"></span>");
                }
                else if (type is { IsBlocked: true })
                {
                    __builder3.AddMarkupContent(47, "<span class=\"fas fa-ban text-danger pl-1\" title=\"Gesperrt\"></span>");
                }
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(48, "\r\n        ");
            __builder2.OpenComponent<DxGridDataColumn>(49);
            __builder2.AddComponentParameter(50, "FieldName", "Name");
            // Rows are sorted by name in ascending order.
            __builder2.AddComponentParameter(51, "SortOrder", GridColumnSortOrder.Ascending);
            __builder2.AddComponentParameter(52, "SortIndex", 1);
            __builder2.CloseComponent();
        }));
        __builder.AddComponentReferenceCapture(53, __value => _grid = (DxGrid)__value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(54, "\r\n\r\n");
        __builder.OpenComponent<RequestDialog>(55);
        // The dialog is opened by the delete button through _deleteDialog, and its close result is
        // passed to OnCloseDeleteRequest.
        __builder.AddComponentParameter(56, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseDeleteRequest));
        __builder.AddComponentParameter(57, "Title", "Besuchertyp löschen");
        __builder.AddAttribute(58, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(59, "p");
            __builder2.AddMarkupContent(60, "\r\n        Möchten Sie den Besuchertyp \"");
            __builder2.OpenElement(61, "b");
            // The question shows the name of the type that is currently selected, which is the one
            // the delete will remove.
            __builder2.AddContent(62, SelectedType.Name);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(63, "\" löschen?\r\n        <br>\r\n        Dieser Vorgang kann nicht Rückgängig gemacht werden.\r\n    ");
            __builder2.CloseElement();
        }));
        __builder.AddComponentReferenceCapture(64, __value => _deleteDialog = (RequestDialog)__value);
        __builder.CloseComponent();
        #pragma warning restore BL0006
    }
}
