/*
 * Drives one signing device through its steps for an attendee. On initialization it builds a fresh
 * process item, marks the device available and listens for start events from the device state. A
 * start for this device marks it busy and runs Run in the background. Run loads the attendee, the
 * event and the signable documents, then picks the language or documents step. After the documents
 * comes the signature step. An accepted signature saves each accepted document, and a timer then
 * reloads the device start page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System.Timers;

namespace SyveTor.Components
{
    public partial class SignatureDeviceContainer : ComponentBase, IDisposable
    {
        /// <summary>
        /// Abort cancels this source and then forces a page reload. Cancelling it stops the service
        /// calls that receive _deviceTaskCt.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; }

        [Parameter]
        public DeviceDto Device { get; set; }

        [Inject]
        private DeviceService DeviceService { get; set; }

        [Inject]
        private PersonDocumentService PersonDocumentService { get; set; }

        [Inject]
        private AttendeeService AttendeeService { get; set; }

        [Inject]
        private EventService EventService { get; set; }

        [Inject]
        private LanguageService LanguageService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ToastService ToastService { get; set; }

        [Inject]
        private IWebHostEnvironment HostEnvironment { get; set; }

        [Inject]
        private LicenseService LicenseService { get; set; }

        [Inject]
        private TimerService Timer { get; set; }

        /// <summary>
        /// Taken from the token source when a start arrives. It is passed to the loads in Run and
        /// to the language lookup in SaveDocuments.
        /// </summary>
        CancellationToken _deviceTaskCt;

        protected override void OnInitialized()
        {
            base.OnInitializedAsync();
            ResetDevice();
            // Removed again in Dispose. Without that, the device state would keep a reference to
            // this component and keep calling it after disposal.
            DeviceService.State.OnStart += StateOnStart;
        }

        public void Dispose()
        {
            DeviceService.State.OnStart -= StateOnStart;
        }

        private void StateOnStart(int deviceId, int attendeeId)
        {
            // Start events carry a device id, and events for any other device are ignored here.
            if (deviceId != this.Device.Id) return;
            DeviceService.State.SetStatus(this.Device, DeviceStatus.Busy);

            _deviceTaskCt = _cancellationTokenSource.Token;
            // Run is started without being awaited. It catches its own exceptions and shows them
            // as toasts, and it redraws through InvokeAsync because it runs off the render
            // context.
            Task.Factory.StartNew(() => Run(attendeeId), _deviceTaskCt);
        }

        private RequestDialog AbortRequest { get; set; }

        private DeviceProcessItem ProcessItem { get; set; }

        private void ShowAbortRequest()
        {
            AbortRequest.Show();
        }

        private void AbortRequestSubmit(bool submit)
        {
            if (!submit) return;

            Abort();
        }

        private void Abort()
        {
            // The step is set to canceled before the token is cancelled and the start page is
            // reloaded.
            ProcessItem.CurrentStep = DeviceProcessState.Canceled;

            _cancellationTokenSource.Cancel();
            RedirectToStart();
        }

        private void RedirectToStart()
        {
            // forceLoad true reloads the page fully, so the component and its process item are
            // built anew.
            NavigationManager.NavigateTo("/device/" + Device.Id + "/" + Device.Token, true);
        }

        private async Task OnAcceptedSignature(string signatureData)
        {
            try
            {
                // The finish step is shown before saving. A failed save result switches to the
                // Error step with the collected messages and returns before the reset timer
                // starts. A ServiceException only shows a toast, and the timer still starts.
                ChangeStep(DeviceProcessState.Finish);

                var result = await SaveDocuments(signatureData);
                if (!result.IsSuccess)
                {
                    ProcessItem.CurrentStep = DeviceProcessState.Error;
                    ProcessItem.ErrorMessage = result.Messages;
                    return;
                }
            }
            catch (ServiceException ex)
            {
                ToastService.ShowError(ex.Message);
            }

            StartResetTimer();
        }

        private void StartResetTimer(bool isError = false)
        {
            // An error would wait 10000 ms, otherwise 4000 ms. OnAcceptedSignature passes no
            // argument, so its reset comes after 4000 ms.
            Timer.SetTimer(isError ? 10000 : 4000);
            Timer.OnElapsed += TimerElapsedHandler;
        }

        private void TimerElapsedHandler(ElapsedEventArgs e)
        {
            RedirectToStart();
        }

        private async Task<ResultCollection> SaveDocuments(string signatureData)
        {
            var results = new ResultCollection();

            // The language is resolved once from the run's UI culture and then used for every
            // document.
            var languageId = await LanguageService.GetIdByLocaleAsync(ProcessItem.UiCulture, _deviceTaskCt);

            // Each document is saved on its own. A failure adds a failed result and the loop moves
            // on, so the other documents are still assigned.
            foreach (var documentId in ProcessItem.AcceptedDocuments)
            {
                try
                {
                    await PersonDocumentService.AssignDocument(ProcessItem.PersonModel.Attendee, documentId,
                        Device.Name,
                        signatureData, "", languageId);
                }
                catch (Exception e)
                {
                    results.Add(Result.Fail(e.Message));
                }
            }

            return results;
        }

        private void ResetDevice()
        {
            // The new item starts with the signature target action. Run fills in the person,
            // documents, culture and step later.
            ProcessItem = new DeviceProcessItem(Device);
            ProcessItem.TargetAction = DeviceTargetAction.Signature;

            // reset device state
            DeviceService.State.SetStatus(Device, DeviceStatus.Available);
        }


        private async Task Run(int attendeeId)
        {
            try
            {
                var attendee = await AttendeeService.Repository.LoadAsync(attendeeId, _deviceTaskCt);
                ProcessItem.PersonModel.Attendee = attendee;
                ProcessItem.PersonModel.Event = await EventService.GetAsync(ProcessItem.PersonModel.Attendee.EventId, _deviceTaskCt);

                ProcessItem.Documents =
                    await PersonDocumentService.GetSignDocumentsAsync(ProcessItem.PersonModel.Attendee,
                        _deviceTaskCt);

                // With no signable documents, the run stops at the Error step with a message
                // localized in the item's current culture.
                if (ProcessItem.Documents.Count <= 0)
                {
                    ProcessItem.CurrentStep = DeviceProcessState.Error;
                    ProcessItem.ErrorMessage = Locale["device_signature_no_documents", ProcessItem.UiCulture];
                }
                else
                {
                    var personId = ProcessItem.PersonModel.Attendee.Person.Id;
                    ProcessItem.UiCulture = await LanguageService.GetCultureFromPersonIdAsync(personId, _deviceTaskCt);

                    // When the person's culture comes back as the invariant culture, the language
                    // selection step is shown first. Any other culture goes straight to the
                    // documents step.
                    ProcessItem.CurrentStep = Equals(ProcessItem.UiCulture, System.Globalization.CultureInfo.InvariantCulture)
                        ? DeviceProcessState.LanguageSelect
                        : DeviceProcessState.Documents;
                }

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                ToastService.ShowError(ex.Message);
            }
        }

        private void ChangeStep(DeviceProcessState step)
        {
            // Skips the redraw when the step is already current. The redraw is scheduled through
            // InvokeAsync, so this works from background code as well.
            if (ProcessItem.CurrentStep == step) return;

            ProcessItem.CurrentStep = step;
            InvokeAsync(StateHasChanged);
        }

        private void AfterDocuments()
        {
            ChangeStep(DeviceProcessState.Signature);
        }
    }
}
