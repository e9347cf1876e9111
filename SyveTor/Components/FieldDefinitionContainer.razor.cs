/*
 * Shows person free fields in a DevExpress grid inside a card and lets the user edit the selected
 * row through a toolbar button and an edit form. One DbContext is created at initialization,
 * serves both the grid's queryable data source and the save handler, and is disposed with the
 * component. Selecting a row stores SelectedItem, which enables the edit button, and the edit form
 * shows FormLayout_FieldDefinition for that row. On save, the matching FieldDefinition is updated
 * and saved, the state provider is told, and the grid's data source is rebuilt and reloaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;

using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class FieldDefinitionContainer : ComponentBase, IDisposable
{
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    [Inject]
    private ToastService Toaster { get; set; }

    [Inject]
    private FieldDefinitionStateProvider FieldDef { get; set; }

    /// <summary>
    /// Lives as long as the component: created in OnInitialized and disposed in Dispose, so the
    /// grid query and the save handler share one change tracker.
    /// </summary>
    private ApplicationDbContext _dbContext;
    /// <summary>
    /// Set by the component reference capture during render, so it is null until the grid has
    /// rendered once; reload and the edit button use it.
    /// </summary>
    private DxGrid _grid;

    private GridDevExtremeDataSource<PersonFreeField> GridDataSource { get; set; }
    /// <summary>
    /// Row chosen in the grid, kept in step by SelectedDataItemChanged; null when nothing is
    /// selected, which disables the edit button.
    /// </summary>
    private object SelectedItem { get; set; }
    private const int PAGE_SIZE = 10;

    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    private void CreateDataSource()
    {
        // Only rows flagged as free fields with a Person target are shown; the query is deferred
        // and runs when the grid data source pages through it.
        var data = _dbContext.PersonFreeFields.Where(a =>
            a.IsFreeField &&
            (a.FieldTarget == FieldTarget.Person));

        GridDataSource = new GridDevExtremeDataSource<PersonFreeField>(data);
    }

    private void GridReloadData()
    {
        // The data source is rebuilt before reloading so the grid runs a fresh query over the same
        // context instead of the old source.
        CreateDataSource();
        _grid.Reload();
    }

    private async Task OnEditModelSaving(GridEditModelSavingEventArgs e)
    {
        // Only edits to existing rows are handled here; new rows pass through without a save.
        if (e.IsNew) return;

        PersonFreeField editModel = (PersonFreeField)e.EditModel;

        // The row is looked up again as a FieldDefinition by the edit model's Id, so the changes
        // go onto the tracked entity rather than the grid's copy; if none is found the handler
        // returns and nothing is saved.
        FieldDefinition dataItem = await _dbContext.FieldDefinition.FindAsync(editModel.Id);
        if (dataItem == null) return;

        // Update model of local variable
        dataItem.Name = editModel.Name;
        dataItem.Type = editModel.Type;
        dataItem.Values = editModel.Values;
        dataItem.IsActive = editModel.IsActive;
        dataItem.IsRequired = editModel.IsRequired;

        try
        {
            // Save changes to DB
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // A failed save shows a toast, puts the tracked entity back to its loaded values and
            // keeps the edit form open, so neither the state provider nor the grid gets the values.
            Toaster.ShowError(ex.Message);
            var entry = _dbContext.Entry(dataItem);
            entry.CurrentValues.SetValues(entry.OriginalValues);
            entry.State = EntityState.Unchanged;
            e.Cancel = true;
            return;
        }

        // Reached only after a successful save, so the state provider receives the values as
        // stored.
        FieldDef.UpdateDefinition(new EditFieldDto(dataItem));
        GridReloadData();
    }

    public void Dispose()
    {
        _dbContext.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2, "<div class=\"card-header\">Freifelder für Personenstammdaten</div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenComponent<DxToolbar>(7);
        builder.AddComponentParameter(8, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        // The toolbar content is a method group cast to RenderFragment, so it is rebuilt on each
        // render and sees the current SelectedItem.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildToolbarItems);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxGrid>(10);
        builder.AddComponentParameter(11, "Data", GridDataSource);
        // User sorting is off, while the Identifier column still sorts ascending through its
        // SortIndex.
        builder.AddComponentParameter(12, "AllowSort", false);
        builder.AddComponentParameter(13, "SelectionMode", GridSelectionMode.Single);
        builder.AddComponentParameter(14, "AllowSelectRowByClick", true);
        builder.AddComponentParameter(15, "KeyFieldName", "Id");
        builder.AddComponentParameter(16, "EditModelSaving",
            EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnEditModelSaving));
        builder.AddComponentParameter(17, "EditMode", GridEditMode.EditForm);
        builder.AddComponentParameter(18, "PageSize", PAGE_SIZE);
        builder.AddComponentParameter(19, "SelectedDataItem", SelectedItem);
        builder.AddComponentParameter(20, "SelectedDataItemChanged",
            EventCallback.Factory.Create<object>(this, value => { SelectedItem = value; }));
        builder.AddAttribute(21, "Columns", (RenderFragment)BuildColumns);
        builder.AddAttribute(22, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext => formBuilder =>
        {
            // The edit model is cast to PersonFreeField, the same type the save handler casts it
            // to.
            var field = (PersonFreeField)editFormContext.EditModel;
            formBuilder.OpenComponent<FormLayout_FieldDefinition>(0);
            formBuilder.AddComponentParameter(1, "Field", field);
            formBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(23, value => _grid = (DxGrid)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbarItem>(0);
        builder.AddComponentParameter(1, "Text", "Bearbeiten");
        builder.AddComponentParameter(2, "Tooltip", "Bearbeiten");
        builder.AddComponentParameter(3, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, _ => _grid.StartEditDataItemAsync(SelectedItem)));
        builder.AddComponentParameter(4, "Enabled", SelectedItem != null);
        builder.AddComponentParameter(5, "IconCssClass", "fas fa-pen");
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxGridSelectionColumn>(0);
        builder.AddComponentParameter(1, "Width", "30px");
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(2);
        builder.AddComponentParameter(3, "Width", "60px");
        builder.AddComponentParameter(4, "FieldName", "Identifier");
        builder.AddComponentParameter(5, "Caption", "Nr.");
        builder.AddComponentParameter(6, "SortIndex", 0);
        builder.AddComponentParameter(7, "SortOrder", GridColumnSortOrder.Ascending);
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(8);
        builder.AddComponentParameter(9, "FieldName", "Name");
        builder.AddComponentParameter(10, "Caption", "Feldname");
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(11);
        builder.AddComponentParameter(12, "FieldName", "Type");
        builder.AddComponentParameter(13, "Caption", "Datentyp");
        builder.AddComponentParameter(14, "Width", "200px");
        builder.AddAttribute(15, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
        {
            // The cell value is cast to FieldType and shown by its display name instead of the raw
            // enum value.
            string displayName = EnumHelper.GetDisplayName((FieldType)context.Value);
            cellBuilder.OpenElement(0, "span");
            cellBuilder.AddContent(1, displayName);
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(16);
        builder.AddComponentParameter(17, "FieldName", "IsRequired");
        builder.AddComponentParameter(18, "Caption", "Pflicht");
        builder.AddComponentParameter(19, "Width", "100px");
        builder.AddAttribute(20, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            BuildCheckBoxCell(cellBuilder, (bool)context.Value)));
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(21);
        builder.AddComponentParameter(22, "FieldName", "IsActive");
        builder.AddComponentParameter(23, "Caption", "Aktiv");
        builder.AddComponentParameter(24, "Width", "100px");
        builder.AddAttribute(25, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            BuildCheckBoxCell(cellBuilder, (bool)context.Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a disabled checkbox as a read-only marker for a bool column value; the callers cast
    /// the cell value to bool before passing it.
    /// </summary>
    private static void BuildCheckBoxCell(RenderTreeBuilder builder, bool value)
    {
        builder.OpenComponent<DxCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "CssClass", "d-inline-block");
        builder.AddComponentParameter(2, "Enabled", false);
        builder.AddComponentParameter(3, "Checked", value);
        builder.CloseComponent();
    }
}
