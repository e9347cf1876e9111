/*
 * Shows a clickable icon that opens a popup holding the caller's child content. Clicking the icon
 * sets PopupVisible, which feeds the popup's Visible parameter, and the popup reports closing back
 * through VisibleChanged, so the flag stays in step both ways.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components.Shared
{
    public class InfoPopup : ComponentBase
    {
        /// <summary>
        /// A fresh id per instance keeps several popups on one page apart.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString();
        private bool PopupVisible { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public string? Hint { get; set; }

        [Parameter]
        public string PopupHeader { get; set; } = "Information";

        [Parameter]
        public string IconCss { get; set; } = "fa-regular fa-fw fa-question-circle";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", IconCss);
            builder.AddAttribute(2, "style", "cursor:pointer");
            builder.AddAttribute(3, "title", Hint);
            // The callback is bound to this component, so setting the flag re-renders it and the
            // popup opens.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopupVisible = true));
            builder.CloseElement();

            builder.OpenComponent<DxPopup>(6);
            builder.AddComponentParameter(7, "Id", _id);
            builder.AddComponentParameter(8, "HeaderText", PopupHeader);
            builder.AddComponentParameter(9, "Visible", PopupVisible);
            builder.AddComponentParameter(10, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => PopupVisible = value));
            // The body template ignores the popup context and wraps ChildContent in a padded div.
            builder.AddAttribute(11, "BodyTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
            {
                body.OpenElement(12, "div");
                body.AddAttribute(13, "class", "p-3");
                body.AddContent(14, ChildContent);
                body.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
