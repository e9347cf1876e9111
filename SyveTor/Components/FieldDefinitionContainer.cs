/*
 * Shows the free field definitions of one target in a paged, single-select DevExpress grid and
 * lets the selected row be edited in a form. On initialization a context from the injected factory
 * backs a query of free fields whose target matches TModel, and the grid reads through a data
 * source wrapping that query. Saving an edited row copies its values onto the entity found by Id
 * in the same context and saves. After a successful save the result goes to the state provider,
 * and the data source is rebuilt before the grid reloads. The context lives until Dispose.
 */
using DevExpress.Blazor;
using DevExpress.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;

namespace SyveTor.Components;

/// <summary>
/// TModel selects both the entity set that is queried and the FieldTarget value used to filter it.
/// </summary>
public class FieldDefinitionContainer<TModel> : ComponentBase, IDisposable
    where TModel: FieldDefinition
{
    /// <summary>
    /// One context per component instance, used by the grid query and by the save path alike, so
    /// saves and reads share its change tracking.
    /// </summary>
    private ApplicationDbContext _dbContext;
    /// <summary>
    /// Assigned by the component reference capture during rendering, so it stays null until the
    /// grid has rendered once.
    /// </summary>
    private DxGrid _grid;
    const int PAGE_SIZE = 10;
    [Inject]
    IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    [Inject]
    ToastService Toaster { get; set; }

    [Inject]
    FieldDefinitionStateProvider FieldDef { get; set; }
    /// <summary>
    /// Replaced by CreateDataSource; the grid picks up the new instance through its Data attribute
    /// on the next render.
    /// </summary>
    GridDevExtremeDataSource<TModel> GridDataSource { get; set; }


    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    private void CreateDataSource()
    {
        // Example: with TModel = EventFreeField this ends up as IsFreeField && FieldTarget ==
        // Event.
        var qry = _dbContext.Set<TModel>().Where(t => t.IsFreeField);
        // Any TModel other than the company and event types falls through to the Person target.
        if (typeof(TModel) == typeof(CompanyFreeField))
            qry = qry.Where(p => p.FieldTarget == FieldTarget.Company);
        else if (typeof(TModel) == typeof(EventFreeField))
            qry = qry.Where(p => p.FieldTarget == FieldTarget.Event);
        else
            qry = qry.Where(p => p.FieldTarget == FieldTarget.Person);
        GridDataSource = new GridDevExtremeDataSource<TModel>(qry);
    }

    /// <summary>
    /// The data source is replaced first so that Reload queries afresh instead of reusing the old
    /// source.
    /// </summary>
    void GridReloadData()
    {
        CreateDataSource();
        _grid.Reload();
    }
    private async Task OnEditModelSaving(GridEditModelSavingEventArgs e)
    {
        // New rows are not persisted here; only edits of existing definitions are written back.
        if (e.IsNew)
            return;

        TModel editModel = (TModel)e.EditModel;
        // Looks the row up through the FieldDefinition set rather than Set<TModel>. If no row has
        // this Id, the edit is dropped without a message.
        var dataItem = await _dbContext.FieldDefinition.FindAsync(editModel.Id);
        if (dataItem is null)
            return;

        // Only these five properties are copied, so values such as the target or the free-field
        // flag keep what is stored.
        dataItem.Name = editModel.Name;
        dataItem.Type = editModel.Type;
        dataItem.Values = editModel.Values;
        dataItem.IsActive = editModel.IsActive;
        dataItem.IsRequired = editModel.IsRequired;

        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // A failed save shows a toast and puts the tracked entity back to its stored values;
            // the state provider update and the grid reload below are skipped.
            Toaster.ShowError(ex.Message);
            var entry = _dbContext.Entry(dataItem);
            entry.CurrentValues.SetValues(entry.OriginalValues);
            entry.State = EntityState.Unchanged;
            return;
        }

        // Reached only after a successful save, so the state provider receives only stored values.
        FieldDef.UpdateDefinition(new EditFieldDto(dataItem));

        GridReloadData();
    }

    /// <summary>
    /// Bound both ways to the grid's selection and also decides whether the edit button is enabled.
    /// </summary>
    object? SelectedItem { get; set; }

    public void Dispose()
    {
        // Releases the context from OnInitialized, and any changes still tracked in it are
        // discarded.
        _dbContext.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-body");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenComponent<DxToolbar>(4);
        builder.AddAttribute(5, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<DxToolbarItem>(0);
            toolbar.AddAttribute(1, "Text", "Bearbeiten");
            toolbar.AddAttribute(2, "Tooltip", "Bearbeiten");
            // Opens the grid's edit form for the selected row; the Enabled attribute below
            // disables the button while nothing is selected.
            toolbar.AddAttribute(3, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => _grid.StartEditDataItemAsync(SelectedItem, null)));
            toolbar.AddAttribute(4, "Enabled", SelectedItem != null);
            toolbar.AddAttribute(5, "IconCssClass", "fas fa-pen");
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxGrid>(7);
        builder.AddAttribute(8, "Data", GridDataSource);
        builder.AddAttribute(9, "AllowSort", false);
        builder.AddAttribute(10, "SelectionMode", GridSelectionMode.Single);
        builder.AddAttribute(11, "AllowSelectRowByClick", true);
        builder.AddAttribute(12, "KeyFieldName", "Id");
        builder.AddAttribute(13, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnEditModelSaving));
        builder.AddAttribute(14, "EditMode", GridEditMode.EditForm);
        builder.AddAttribute(15, "PageSize", PAGE_SIZE);
        builder.AddAttribute(16, "SelectedDataItem", SelectedItem);
        // Invoking this EventCallback re-renders the component, which refreshes the toolbar
        // button's Enabled state.
        builder.AddAttribute(17, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, value => { SelectedItem = value; }));
        builder.AddAttribute(18, "Columns", (RenderFragment)BuildColumns);
        // The edit form shows the field layout component for the edit model, cast to TModel.
        builder.AddAttribute(19, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext => form =>
        {
            TModel model = (TModel)editFormContext.EditModel;
            form.OpenComponent<FormLayout_FieldDefinition<TModel>>(0);
            form.AddAttribute(1, "Field", model);
            form.CloseComponent();
        }));
        // The captured grid is needed by the toolbar click and by GridReloadData.
        builder.AddComponentReferenceCapture(20, grid => _grid = (DxGrid)grid);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<DxGridSelectionColumn>(0);
        columns.AddAttribute(1, "Width", "30px");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(2);
        columns.AddAttribute(3, "Width", "60px");
        columns.AddAttribute(4, "FieldName", "Identifier");
        columns.AddAttribute(5, "Caption", "Nr.");
        // Rows are ordered ascending by Identifier, and AllowSort false on the grid keeps users
        // from changing that.
        columns.AddAttribute(6, "SortIndex", 0);
        columns.AddAttribute(7, "SortOrder", GridColumnSortOrder.Ascending);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(8);
        columns.AddAttribute(9, "FieldName", "Name");
        columns.AddAttribute(10, "Caption", "Feldname");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(11);
        columns.AddAttribute(12, "FieldName", "Type");
        columns.AddAttribute(13, "Caption", "Datentyp");
        columns.AddAttribute(14, "Width", "200px");
        columns.AddAttribute(15, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
        {
            // The cell value is cast to FieldType so the enum's display name is shown instead of
            // its raw value.
            string displayName = EnumHelper.GetDisplayName((FieldType)context.Value);
            cell.OpenElement(0, "span");
            cell.AddContent(1, displayName);
            cell.CloseElement();
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(16);
        columns.AddAttribute(17, "FieldName", "IsRequired");
        columns.AddAttribute(18, "Caption", "Pflicht");
        columns.AddAttribute(19, "Width", "100px");
        columns.AddAttribute(20, "CellDisplayTemplate", CheckBoxTemplate);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(21);
        columns.AddAttribute(22, "FieldName", "IsActive");
        columns.AddAttribute(23, "Caption", "Aktiv");
        columns.AddAttribute(24, "Width", "100px");
        columns.AddAttribute(25, "CellDisplayTemplate", CheckBoxTemplate);
        columns.CloseComponent();
    }

    /// <summary>
    /// Shared read-only checkbox for both bool columns; the cast expects a non-null bool cell
    /// value.
    /// </summary>
    private static RenderFragment<GridDataColumnCellDisplayTemplateContext> CheckBoxTemplate => context => cell =>
    {
        cell.OpenComponent<DxCheckBox<bool>>(0);
        cell.AddAttribute(1, "CssClass", "d-inline-block");
        cell.AddAttribute(2, "Enabled", false);
        cell.AddAttribute(3, "Checked", (bool)context.Value);
        cell.CloseComponent();
    };
}
