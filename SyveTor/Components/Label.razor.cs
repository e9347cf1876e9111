/*
 * Produces a label's text from the property chosen by the For expression. It prefers
 * DisplayAttribute's Name, then DisplayNameAttribute, and otherwise uses the member's own name.
 * Any unmatched attributes are captured in AdditionalAttributes.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;

namespace SyveTor.Components
{
    public partial class Label : ComponentBase
    {
        [Parameter] public Expression<Func<string>> For { get; set; } = null!;

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object>? AdditionalAttributes { get; set; }

        /// <summary>
        /// The reflection lookup runs again on every read.
        /// </summary>
        private string? LabelText => GetDisplayName();

        private string? GetDisplayName()
        {
            // The cast requires the body to be a member access such as () => model.Title, so any
            // other expression shape throws InvalidCastException.
            var member = (MemberExpression)For.Body;
            string? name = member.Member.Name;

            if (member.Member.GetCustomAttribute(typeof(DisplayAttribute)) is DisplayAttribute attribute)
            {
                // If a DisplayAttribute exists but its Name is unset, the result is null and the
                // later fallbacks are not tried.
                name = attribute.Name;
            }
            else if (member.Member.GetCustomAttribute(typeof(DisplayNameAttribute)) is DisplayNameAttribute displayNameAttribute)
            {
                name = displayNameAttribute.DisplayName;
            }

            return name;
        }
    }
}
