/*
 * Loads home page data at initialization: the authentication state, the total and per-location
 * presence counts from the presence service, and a display name for the signed-in user from the
 * users table. Links open in-app or in a new tab, and Dispose releases the presence service and
 * database context.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages
{
    public partial class Home
    {
        private int _countPresence;
        [Inject] private PresenceService PresenceLogic { get; set; }

        private IList<PresenceCountLocationDto> _presenceList;

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ApplicationDbContext DbContext { get; set; }
        [Inject] private IJSRuntime JsRuntime { get; set; }

        [Inject] private AuthenticationStateProvider AuthState { get; set; }

        private AuthenticationState _authState;

        private string _userName;

        protected override async Task OnInitializedAsync()
        {
            _authState = await AuthState.GetAuthenticationStateAsync();
            _countPresence = await PresenceLogic.CountPresent();
            // Each await finishes before the next starts, so the two presence queries run one
            // after the other.
            _presenceList = await PresenceLogic.CountPresenceByLocation();

            // Benutzername aus der Datenbank laden
            var loginName = _authState.User.Identity.Name;
            if (loginName != null)
            {
                var name = await DbContext.Users
                    .Where(u => u.UserName == loginName)
                    .Select(u => u.Name)
                    .FirstOrDefaultAsync();
                // FirstOrDefaultAsync yields null when no user matches or the stored Name is null;
                // either way the login name is shown instead.
                _userName = name ?? loginName;
            }
            else
            {
                _userName = null;
            }
        }

        private async Task NavigateToUrlAsync(string url, bool openInNewTab)
        {
            if (openInNewTab)
            {
                // Calls the browser's window.open through JS interop with target _blank, because
                // NavigationManager navigates within the current window.
                await JsRuntime.InvokeVoidAsync("open", url, "_blank");
            }
            else
            {
                NavigationManager.NavigateTo(url);
            }
        }


        public void Dispose()
        {
            PresenceLogic.Dispose();
            DbContext?.Dispose();
        }
    }
}
