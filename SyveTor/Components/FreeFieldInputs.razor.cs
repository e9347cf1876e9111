/*
 * Renders an editor for each of up to ten free-text fields on a model, taking each field's
 * caption, settings and active flag from the FreeFields list, which is matched by the identifiers
 * "01" through "10". For each active entry, BuildRenderTree passes BuildFieldItem an expression, a
 * getter and a setter for the matching FreeFieldN property. BuildFieldItem wraps a FieldEdit
 * editor and a ValidationMessage for that property in a DxFormLayoutItem. Entries that are missing
 * or inactive produce no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public class FreeFieldInputs<TModel> : ComponentBase
        where TModel : class, IFreeField
    {
        private TModel _model;

        [Parameter] public IList<EditFieldDto> FreeFields { get; set; }
        [Parameter] public TModel Model { get; set; }
        /// <summary>
        /// Defaults to true and is passed unchanged to every FieldEdit that is rendered.
        /// </summary>
        [Parameter] public bool Enabled { get; set; } = true;

        [CascadingParameter] private EditContext EditContext { get; set; }

        protected override void OnInitialized()
        {
            // Needs a cascading EditContext whose model is a TModel. If there is no EditContext,
            // this throws a NullReferenceException. If the model is some other type, the cast
            // throws an InvalidCastException.
            _model = (TModel)EditContext.Model;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Sequence starts step by 12 because BuildFieldItem uses sequence through sequence +
            // 11, so each field keeps its own fixed range. For example, field 1 uses 0–11 and
            // field 2 uses 12–23.
            var field1 = GetFreeFieldDto("01");
            // If no DTO has this identifier, the null-conditional yields null and the field is
            // treated as inactive.
            if (field1?.IsActive ?? false)
            {
                // The first lambda becomes an expression tree so ValidationMessage can identify
                // the property. The second is a plain delegate that reads the current value when
                // the template renders.
                BuildFieldItem(__builder, 0, field1, () => Model.FreeField1, () => Model.FreeField1, __value => Model.FreeField1 = __value);
            }

            var field2 = GetFreeFieldDto("02");
            if (field2?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 12, field2, () => Model.FreeField2, () => Model.FreeField2, __value => Model.FreeField2 = __value);
            }

            var field3 = GetFreeFieldDto("03");
            if (field3?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 24, field3, () => Model.FreeField3, () => Model.FreeField3, __value => Model.FreeField3 = __value);
            }

            var field4 = GetFreeFieldDto("04");
            if (field4?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 36, field4, () => Model.FreeField4, () => Model.FreeField4, __value => Model.FreeField4 = __value);
            }

            var field5 = GetFreeFieldDto("05");
            if (field5?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 48, field5, () => Model.FreeField5, () => Model.FreeField5, __value => Model.FreeField5 = __value);
            }

            var field6 = GetFreeFieldDto("06");
            if (field6?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 60, field6, () => Model.FreeField6, () => Model.FreeField6, __value => Model.FreeField6 = __value);
            }

            var field7 = GetFreeFieldDto("07");
            if (field7?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 72, field7, () => Model.FreeField7, () => Model.FreeField7, __value => Model.FreeField7 = __value);
            }

            var field8 = GetFreeFieldDto("08");
            if (field8?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 84, field8, () => Model.FreeField8, () => Model.FreeField8, __value => Model.FreeField8 = __value);
            }

            var field9 = GetFreeFieldDto("09");
            if (field9?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 96, field9, () => Model.FreeField9, () => Model.FreeField9, __value => Model.FreeField9 = __value);
            }

            var field10 = GetFreeFieldDto("10");
            if (field10?.IsActive ?? false)
            {
                BuildFieldItem(__builder, 108, field10, () => Model.FreeField10, () => Model.FreeField10, __value => Model.FreeField10 = __value);
            }
        }

        private void BuildFieldItem(RenderTreeBuilder __builder, int sequence, EditFieldDto field,
            Expression<Func<string>> valueExpression, Func<string> getValue, Action<string> setValue)
        {
            __builder.OpenComponent<DxFormLayoutItem>(sequence);
            __builder.AddComponentParameter(sequence + 1, "Caption", field.Name);
            __builder.AddComponentParameter(sequence + 2, "ColSpanMd", 6);
            // The template's context argument is not used. The inner fragment runs when the layout
            // item renders its template, so the value comes from Model at that moment.
            __builder.AddAttribute(sequence + 3, "Template", (RenderFragment<object>)(context => __builder2 =>
            {
                __builder2.OpenComponent<FieldEdit>(sequence + 4);
                __builder2.AddComponentParameter(sequence + 5, "Field", field);
                __builder2.AddComponentParameter(sequence + 6, "Enabled", Enabled);
                __builder2.AddComponentParameter(sequence + 7, "Value", getValue());
                // With this component as the receiver, ComponentBase re-renders after setValue
                // writes the edited value back to the model property.
                __builder2.AddComponentParameter(sequence + 8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(sequence + 9, "\r\n                ");
                __builder2.OpenComponent<ValidationMessage<string>>(sequence + 10);
                __builder2.AddComponentParameter(sequence + 11, "For", valueExpression);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Returns the first DTO whose identifier matches, so later duplicates are ignored, and
        /// null when none matches. LINQ throws an ArgumentNullException if FreeFields is null.
        /// </summary>
        private EditFieldDto GetFreeFieldDto(string identifier) => FreeFields.FirstOrDefault(p => p.Identifier == identifier);
    }
}
