/*
 * Shows the documents in Data in a DevExpress grid with multi-row checkbox selection and keeps the
 * parent's Documents list in step with the grid's selection. The grid reads its selection through
 * SelectedItems, whose getter returns Documents and whose setter routes through SelectionChanged.
 * That method replaces Documents and raises DocumentsChanged. The _renderFinish flag is set in
 * OnAfterRender, and until then SelectionChanged ignores every selection event.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace SyveTor.Components
{
    public class DocumentSelector : ComponentBase
    {
        [Parameter] public List<Document> Documents { get; set; }
        [Parameter] public EventCallback<List<Document>> DocumentsChanged { get; set; }
        [Parameter] public List<Document> Data { get; set; } = new();

        /// <summary>
        /// False until OnAfterRender runs with firstRender. While it is false, selection changes
        /// from the grid are dropped and Documents stays as the parent passed it.
        /// </summary>
        private bool _renderFinish;

        private IReadOnlyList<object> SelectedItems
        {
            // List<Document> converts to IReadOnlyList<object> through interface covariance, so no
            // copy is made here.
            get => Documents;
            set => SelectionChanged(value);
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
                _renderFinish = true;
        }

        private void SelectionChanged(IReadOnlyList<object> selectedItems)
        {
            if (!_renderFinish) return;

            // Cast throws if any item is not a Document. The grid's rows come from Data, a
            // List<Document>.
            var d = selectedItems.Cast<Document>().ToList();
            Documents = d;
            DocumentsChanged.InvokeAsync(d);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxGrid>(0);
            __builder.AddComponentParameter(1, "Data", Data);
            // Grid rows are identified by their Id field.
            __builder.AddComponentParameter(2, "KeyFieldName", "Id");
            __builder.AddComponentParameter(3, "SelectionMode", GridSelectionMode.Multiple);
            __builder.AddComponentParameter(4, "ShowFilterRow", true);
            __builder.AddComponentParameter(5, "PageSize", 10);
            __builder.AddComponentParameter(6, "SelectedDataItems", SelectedItems);
            __builder.AddComponentParameter(7, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, (IReadOnlyList<object> value) => SelectedItems = value));
            __builder.AddAttribute(8, "Columns", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DxGridSelectionColumn>(9);
                __builder2.AddComponentParameter(10, "Width", "35px");
                __builder2.CloseComponent();

                __builder2.OpenComponent<DxGridDataColumn>(12);
                __builder2.AddComponentParameter(13, "FieldName", "Name");
                __builder2.CloseComponent();

                __builder2.OpenComponent<DxGridDataColumn>(15);
                __builder2.AddComponentParameter(16, "FieldName", "Type");
                __builder2.AddComponentParameter(17, "Caption", "Typ");
                // The cell value is cast to DocumentType, so this column's field must hold that
                // enum. The cell shows EnumHelper's display name rather than the raw enum value.
                __builder2.AddAttribute(18, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => __builder3 =>
                {
                    __builder3.OpenElement(19, "span");
                    __builder3.AddContent(20, EnumHelper.GetDisplayName((DocumentType)context.Value));
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();

                __builder2.OpenComponent<DxGridDataColumn>(22);
                __builder2.AddComponentParameter(23, "FieldName", "ValidityTime");
                __builder2.AddComponentParameter(24, "Caption", "Gültigkeit");
                // An empty template, so this column's filter row cell renders nothing and cannot
                // be filtered from there.
                __builder2.AddAttribute(25, "FilterRowCellTemplate", (RenderFragment<GridDataColumnFilterRowCellTemplateContext>)(context => __builder3 => { }));
                // Shows the number followed by " Tage". For example, a value of 30 renders as "30
                // Tage".
                __builder2.AddAttribute(26, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => __builder3 =>
                {
                    __builder3.OpenElement(27, "span");
                    __builder3.AddContent(28, context.Value);
                    __builder3.AddContent(29, " Tage");
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
