/*
 * Renders a label element whose text is the display name of the property that For points to,
 * passing any extra attributes straight onto the element.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared
{
    public class Label : ComponentBase
    {
        [Parameter]
        public Expression<Func<string>>? For { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object>? AdditionalAttributes { get; set; }

        // Label text based on model's Display or DisplayName attribute
        private string LabelText => GetDisplayName();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddContent(2, LabelText);
            builder.CloseElement();
        }

        /// <summary>
        /// For is required and its body must be a member access such as () =&gt; model.Name, or the
        /// cast throws. A Display attribute name wins over a DisplayName attribute, and with
        /// neither the plain member name is used.
        /// </summary>
        private string GetDisplayName()
        {
            var memberExpression = (MemberExpression)For!.Body;
            var displayName = memberExpression.Member.Name;
            if (memberExpression.Member.GetCustomAttribute(typeof(DisplayAttribute)) is DisplayAttribute displayAttr)
                displayName = displayAttr.Name;
            else if (memberExpression.Member.GetCustomAttribute(typeof(DisplayNameAttribute)) is DisplayNameAttribute
                         displayNameAttr)
                displayName = displayNameAttr.DisplayName;
            return displayName;
        }
    }
}
