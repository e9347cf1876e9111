/*
 * Renders a card holding one row of filter editors (start date, end date, change action, object
 * type and a free search text), each bound two ways to a property of the supplied ChangeLogFilter.
 * Every editor's change callback writes the new value straight into that filter object. Any
 * component holding the same instance therefore sees the edit, for example through the filter's
 * PropertyChanged event, without this component raising an event of its own. Each of the five
 * Enabled parameters disables one editor but leaves it visible. When Filter is null, only the
 * empty card and row are rendered.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Filter;


namespace SyveTor.Components
{
    public class ChangeLogFilterBox : ComponentBase
    {
        /// <summary>
        /// The editors below assign directly into this object's properties, so the caller's own
        /// instance receives every change rather than a copy held here.
        /// </summary>
        [Parameter] public ChangeLogFilter? Filter { get; set; }
        /// <summary>
        /// These flags are passed to the matching editor's Enabled parameter. They default to true,
        /// so every editor is editable unless a caller switches it off.
        /// </summary>
        [Parameter] public bool StartDateFilterEnabled { get; set; } = true;
        [Parameter] public bool EndDateFilterEnabled { get; set; } = true;
        [Parameter] public bool ActionFilterEnabled { get; set; } = true;
        [Parameter] public bool ObjectFilterEnabled { get; set; } = true;
        [Parameter] public bool FilterTextEnabled { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "card mb-2");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "card-body");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "row");
            // Without a filter there is nothing to bind to, so the editors are skipped. In both
            // cases the three CloseElement calls at the end match the three OpenElement calls
            // above this block.
            if (Filter != null)
            {
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "col-md-2");
                __builder.AddMarkupContent(8, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Von</label>\r\n                    ");
                // The nullable DateTime type lets the clear button set the bound start date back
                // to null instead of forcing a value.
                __builder.OpenComponent<DxDateEdit<DateTime?>>(9);
                __builder.AddComponentParameter(10, "Enabled", StartDateFilterEnabled);
                __builder.AddComponentParameter(11, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                __builder.AddComponentParameter(12, "Date", Filter.StartDate);
                // The callback stores the picked date in Filter.StartDate. Together with Date and
                // DateExpression this forms a two-way binding, and the expression tells the editor
                // which model property it edits.
                __builder.AddComponentParameter(13, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Filter.StartDate = __value, Filter.StartDate)));
                __builder.AddComponentParameter(14, "DateExpression", (Expression<Func<DateTime?>>)(() => Filter.StartDate));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "col-md-2");
                __builder.AddMarkupContent(17, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Bis</label>\r\n                    ");
                __builder.OpenComponent<DxDateEdit<DateTime?>>(18);
                __builder.AddComponentParameter(19, "Enabled", EndDateFilterEnabled);
                __builder.AddComponentParameter(20, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                __builder.AddComponentParameter(21, "Date", Filter.EndDate);
                // Mirrors the start-date binding, but the value goes to Filter.EndDate and
                // EndDateFilterEnabled controls the editor.
                __builder.AddComponentParameter(22, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Filter.EndDate = __value, Filter.EndDate)));
                __builder.AddComponentParameter(23, "DateExpression", (Expression<Func<DateTime?>>)(() => Filter.EndDate));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "col-md-2");
                __builder.AddMarkupContent(26, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Aktion</label>\r\n                    ");
                // The items come from the shared ChangeLogFilter.ArchiveActions list. Each item's
                // DisplayText is shown and its Type becomes the selected value, and "Alle" is
                // shown while Filter.Action is null.
                __builder.OpenComponent<DxComboBox<EnumWrapper<ChangeAction>, ChangeAction?>>(27);
                __builder.AddComponentParameter(28, "TextFieldName", "DisplayText");
                __builder.AddComponentParameter(29, "ValueFieldName", "Type");
                __builder.AddComponentParameter(30, "NullText", "Alle");
                __builder.AddComponentParameter(31, "Data", ChangeLogFilter.ArchiveActions);
                __builder.AddComponentParameter(32, "Enabled", ActionFilterEnabled);
                __builder.AddComponentParameter(33, "Value", Filter.Action);
                __builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<ChangeAction?>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Filter.Action = __value, Filter.Action)));
                __builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<ChangeAction?>>)(() => Filter.Action));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "col-md-2");
                __builder.AddMarkupContent(38, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Objekt</label>\r\n                    ");
                // Uses the same combo-box setup as the action picker, but the items come from
                // ChangeLogFilter.ObjectTypes and the selection is written to Filter.ObjectType.
                __builder.OpenComponent<DxComboBox<EnumWrapper<ObjectType>, ObjectType?>>(39);
                __builder.AddComponentParameter(40, "TextFieldName", "DisplayText");
                __builder.AddComponentParameter(41, "ValueFieldName", "Type");
                __builder.AddComponentParameter(42, "NullText", "Alle");
                __builder.AddComponentParameter(43, "Data", ChangeLogFilter.ObjectTypes);
                __builder.AddComponentParameter(44, "Enabled", ObjectFilterEnabled);
                __builder.AddComponentParameter(45, "Value", Filter.ObjectType);
                __builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<ObjectType?>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Filter.ObjectType = __value, Filter.ObjectType)));
                __builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<ObjectType?>>)(() => Filter.ObjectType));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.OpenElement(48, "div");
                // The search column is wider (col-md-3) than the four columns before it (col-md-2
                // each), so the row uses 11 of Bootstrap's 12 grid columns.
                __builder.AddAttribute(49, "class", "col-md-3");
                __builder.AddMarkupContent(50, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Suche</label>\r\n                    ");
                __builder.OpenComponent<DxTextBox>(51);
                __builder.AddComponentParameter(52, "Enabled", FilterTextEnabled);
                __builder.AddComponentParameter(53, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                __builder.AddComponentParameter(54, "Text", Filter.FilterText);
                // Each reported text change is written to Filter.FilterText. How often this fires
                // depends on the text box's update mode, which keeps its default here.
                __builder.AddComponentParameter(55, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Filter.FilterText = __value, Filter.FilterText)));
                __builder.AddComponentParameter(56, "TextExpression", (Expression<Func<string>>)(() => Filter.FilterText));
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
