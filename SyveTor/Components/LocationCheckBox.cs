/*
 * Renders one DevExpress checkbox per location from the injected LocationService and keeps the
 * parent's SelectedLocations list in step with the ticks. OnInitializedAsync loads the locations
 * into _locations and marks each as checked when SelectedLocations holds an equal entity per
 * EntityComparer. OnCheckedChanged then updates that map, adds to or removes from
 * SelectedLocations in place, and raises SelectedLocationsChanged with that same list instance.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyveTor.Components
{
    public class LocationCheckBox : ComponentBase
    {
        [Inject] private Services.LocationService Service { get; set; }

        [Parameter] public IList<Location> SelectedLocations { get; set; } = new List<Location>();
        [Parameter] public EventCallback<IList<Location>> SelectedLocationsChanged { get; set; }

        /// <summary>
        /// Maps each loaded location to its check state. It is empty until the load completes, so
        /// the first render shows no checkboxes.
        /// </summary>
        private IDictionary<Location, bool> _locations = new Dictionary<Location, bool>();

        protected override async Task OnInitializedAsync()
        {
            var locationComparer = new EntityComparer<Location>();
            var loc = await Service.ListAsync();
            foreach (var l in loc)
                _locations.Add(l, SelectedLocations.Contains(l, locationComparer));
        }

        private void OnCheckedChanged(Location location, bool isChecked)
        {
            // location is the same instance used as the dictionary key, captured while rendering,
            // so the indexer finds the existing entry.
            _locations[location] = isChecked;
            // Adding appends the dictionary's instance. Removal matches by Id rather than
            // reference and removes only the first match, so an equal instance that came from
            // elsewhere is still found.
            if (isChecked)
                SelectedLocations.Add(location);
            else
                for (int i = 0; i < SelectedLocations.Count; i++)
                    if (SelectedLocations[i].Id == location.Id)
                    {
                        SelectedLocations.RemoveAt(i);
                        break;
                    }

            SelectedLocationsChanged.InvokeAsync(SelectedLocations);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            foreach (var (location, isChecked) in _locations)
            {
                __builder.OpenComponent<DxCheckBox<bool>>(0);
                __builder.AddAttribute(1, nameof(DxCheckBox<bool>.Checked), isChecked);
                __builder.AddAttribute(2, nameof(DxCheckBox<bool>.CheckedExpression), (System.Linq.Expressions.Expression<System.Func<bool>>)(() => isChecked));
                __builder.AddAttribute(3, nameof(DxCheckBox<bool>.CssClass), "mt-2");
                // Each checkbox's callback captures its own location, so a tick updates only that
                // entry.
                __builder.AddAttribute(4, nameof(DxCheckBox<bool>.CheckedChanged), EventCallback.Factory.Create<bool>(this, (checkedValue) => OnCheckedChanged(location, checkedValue)));
                __builder.AddAttribute(5, nameof(DxCheckBox<bool>.ChildContent), (RenderFragment)(__builder2 =>
                {
                    __builder2.AddContent(6, location.Name);
                }));
                __builder.CloseComponent();
            }
        }
    }
}
