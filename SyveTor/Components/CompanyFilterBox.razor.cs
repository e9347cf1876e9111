/*
 * Renders the controls of a company filter bar and keeps the parent informed of changes to the
 * bound CompanyFilter. On initialization the component subscribes to the filter's PropertyChanged
 * event and unsubscribes in Dispose, so each notification, whatever raised it, is forwarded
 * through FilterValueChanged. The setter helpers write straight into the shared Filter object
 * rather than into local state. The two render helpers build dropdown items whose check icons
 * reflect the filter's current values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Filter;
using DevExpress.Blazor;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components
{
    public partial class CompanyFilterBox : ComponentBase, IDisposable
    {
        #region params

        /// <summary>
        /// Shared with the parent and changed in place; it must be non-null before OnInitialized
        /// runs, since the subscription dereferences it.
        /// </summary>
        [Parameter]
        public CompanyFilter Filter { get; set; }
        [Parameter]
        public bool Enabled { get; set; }
        /// <summary>
        /// Raised with no argument, so the parent reads Filter itself to learn the new values.
        /// </summary>
        [Parameter]
        public EventCallback FilterValueChanged { get; set; }

        #endregion

        /// <summary>
        /// Static because neither fragment uses instance state, so one delegate serves every
        /// component instance.
        /// </summary>
        private static readonly RenderFragment SearchLabel = builder =>
        {
            builder.AddContent(10, "Suche nach");
        };

        private static readonly RenderFragment BlockedLabel = builder =>
        {
            builder.AddMarkupContent(43, "<span class=\"fas fa-ban\"></span>&nbsp;Gesperrt");
        };

        /// <summary>
        /// observe the PropertyChanged event of the filter
        /// </summary>
        protected override void OnInitialized()
        {
            Filter.PropertyChanged += OnFilterChange;
        }

        /// <summary>
        /// Handler for the PropertyChanged event. Invokes the FilterValueChanged callback
        /// </summary>
        private void OnFilterChange(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Forwards every notification regardless of the property name in args, so each
            // PropertyChanged raised by the filter produces one callback.
            FilterValueChanged.InvokeAsync();
        }

        /// <summary>
        /// stop observing the PropertyChanged event of the filter
        /// </summary>
        public void Dispose()
        {
            // Detaching stops the filter, which may outlive this component, from calling into it
            // after disposal.
            Filter.PropertyChanged -= OnFilterChange;
        }

        private void SetFilterType(CompanyFilterType value)
        {
            // Assigns the whole value, replacing the previous one rather than toggling a single
            // flag.
            Filter.FilterType = value;
        }

        private void RenderFilterTypeItems(RenderTreeBuilder builder)
        {
            foreach (var item in Enum.GetValues<CompanyFilterType>())
            {
                // Computed before the fragment is created, so each item captures the check state
                // at the time this method runs; HasFlag marks every item contained in the current
                // value, e.g. with FilterType holding A and B combined, both the A and the B items
                // show the check icon.
                var iconClass = "fas fa-fw " + (Filter.FilterType.HasFlag(item) ? "fa-check" : "");
                builder.OpenComponent<DropdownListItem<CompanyFilterType>>(12);
                builder.AddComponentParameter(13, "Item", item);
                // The content ignores context and uses the captured loop item instead.
                builder.AddAttribute(14, "ChildContent", (RenderFragment<CompanyFilterType>)(context => itemBuilder =>
                {
                    itemBuilder.OpenElement(15, "div");
                    itemBuilder.AddAttribute(16, "style", "cursor:pointer");
                    itemBuilder.OpenElement(17, "span");
                    itemBuilder.OpenElement(18, "i");
                    itemBuilder.AddAttribute(19, "class", iconClass);
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(20, " &nbsp;");
                    itemBuilder.AddContent(21, EnumHelper.GetDisplayName(item));
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        private void SetFilterText(string value)
        {
            Filter.FilterText = value;
        }

        private void ClearFilterText(MouseEventArgs args)
        {
            // The cleared text is an empty string, not null.
            Filter.FilterText = "";
        }

        private void SetIsBlocked(bool? value)
        {
            Filter.IsBlocked = value;
        }

        private void RenderBlockedItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DropdownListItem<bool?>>(45);
            // The null item stands for the unset state; while IsBlocked is null, neither the true
            // nor the false item below shows a check icon.
            builder.AddComponentParameter(46, "Item", default(bool?));
            builder.AddAttribute(47, "ChildContent", (RenderFragment<bool?>)(context => itemBuilder =>
            {
                itemBuilder.AddMarkupContent(48, "<div class=\"small\" style=\"cursor: pointer\"><span class=\"fa-solid fa-fw fa-xmark\"></span>&nbsp;Zurücksetzten </div>");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(49, " <div class=\"dropdown-divider\"></div> ");

            builder.OpenComponent<DropdownListItem<bool?>>(50);
            builder.AddComponentParameter(51, "Item", (bool?)true);
            builder.AddAttribute(52, "ChildContent", (RenderFragment<bool?>)(context => itemBuilder =>
            {
                itemBuilder.OpenElement(53, "div");
                itemBuilder.AddAttribute(54, "style", "cursor: pointer");
                // Evaluated inside the fragment, so the check follows IsBlocked each time the item
                // renders; comparing with true leaves null unchecked.
                var iconClass = "fas fa-fw " + (Filter.IsBlocked == true ? "fa-check" : "");
                itemBuilder.OpenElement(55, "span");
                itemBuilder.OpenElement(56, "i");
                itemBuilder.AddAttribute(57, "class", iconClass);
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(58, " &nbsp;Ja ");
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(59, " ");

            builder.OpenComponent<DropdownListItem<bool?>>(60);
            builder.AddComponentParameter(61, "Item", (bool?)false);
            builder.AddAttribute(62, "ChildContent", (RenderFragment<bool?>)(context => itemBuilder =>
            {
                itemBuilder.OpenElement(63, "div");
                itemBuilder.AddAttribute(64, "style", "cursor: pointer");
                var iconClass = "fas fa-fw " + (Filter.IsBlocked == false ? "fa-check" : "");
                itemBuilder.OpenElement(65, "span");
                itemBuilder.OpenElement(66, "i");
                itemBuilder.AddAttribute(67, "class", iconClass);
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(68, " &nbsp;Nein ");
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void ClearFilter()
        {
            Filter.ClearFilter();
        }
    }
}
