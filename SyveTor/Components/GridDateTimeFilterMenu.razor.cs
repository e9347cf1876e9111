/*
 * Maps between a grid column's filter criteria and a single date value. OnInitialized reads the
 * constant of an existing binary criteria into SelectedValue, and each date change writes a new
 * criteria of the form field, OperatorType, value back into FilterContext, so a criteria written
 * here is read back when the menu opens again.
 */
using Microsoft.AspNetCore.Components;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;

namespace SyveTor.Components
{
    public partial class GridDateTimeFilterMenu : ComponentBase
    {
        [Parameter]
        public GridDataColumnFilterMenuTemplateContext FilterContext { get; set; }
        
        /// <summary>
        /// With the full DateTime range as defaults, the editor imposes no bounds.
        /// </summary>
        [Parameter]
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        
        [Parameter]
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        
        /// <summary>
        /// With the default, a picked value V filters the column to FieldName &gt;= V.
        /// </summary>
        [Parameter]
        public BinaryOperatorType OperatorType { get; set; } = BinaryOperatorType.GreaterOrEqual;
        private DateTime? SelectedValue { get; set; }

        protected override void OnInitialized()
        {
            // FilterCriteria must be null or hold a binary operator whose right side is a constant. A
            // null criteria leaves the editor empty; any other shape throws during initialization.
            if (FilterContext.FilterCriteria is null)
            {
                SelectedValue = null;
                return;
            }
            var binaryOperator = FilterContext.FilterCriteria as BinaryOperator;
            if (binaryOperator == null)
            {
                throw new InvalidOperationException("Only BinaryOperators are supported");
            }

            var operand = binaryOperator.RightOperand as OperandValue;
            if (operand == null)
            {
                throw new InvalidOperationException("Invalid BinaryOperator");
            }
            // The as cast yields null when the constant is not a DateTime, leaving the editor
            // empty instead of failing.
            SelectedValue = operand.Value as DateTime?;
        }

        private void DateChanged(DateTime? value)
        {
            SelectedValue = value;
            UpdateCriteria();
        }

        private void UpdateCriteria()
        {
            // Rebuilt on each change, replacing the column's previous criteria.
            FilterContext.FilterCriteria = CreateDateCriteria(SelectedValue, FilterContext.DataColumn.FieldName, OperatorType);
        }

        private static CriteriaOperator CreateDateCriteria(DateTime? value, string fieldName, BinaryOperatorType type)
        {
            var operand = new OperandProperty(fieldName);
            return new BinaryOperator(operand, value, type);
        }
    }
}
