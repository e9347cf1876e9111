/*
 * Code-behind for a navigation menu component. On initialization it gets the signed-in user from
 * the authentication state, then loads the locations returned for that user into _locations. Two
 * flags hold popup visibility state.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.License;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Reflection.Metadata;
using System.Threading.Tasks;

namespace SyveTor.Components
{
    public partial class NavMenu : ComponentBase
    {
        #region Properties

        /// <summary>
        /// Set by dependency injection before OnInitializedAsync runs, so it is usable there.
        /// </summary>
        [Inject]
        private LocationService Service { get; set; }

        [Inject]
        private LicenseService LicenseService { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthState { get; set; }

        #endregion Properties

        #region Fields

        private System.Security.Claims.ClaimsPrincipal _currentUser;

        /// <summary>
        /// Stays null until loading finishes, and Blazor may render the component once before that.
        /// </summary>
        private IList<Location> _locations;

        private bool _bookingPopupVisible;

        private bool _evacuatePopupVisible;

        #endregion Fields

        #region Methods
        protected override async Task OnInitializedAsync()
        {
            // The user is fetched first because the location query below takes it as its argument.
            _currentUser = (await AuthState.GetAuthenticationStateAsync()).User;
            _locations = await Service.LoadSelectAsync( _currentUser);
            await base.OnInitializedAsync();
        }


        #endregion Methods

    }
}
