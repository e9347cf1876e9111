/*
 * Walks the cascaded process item's documents one at a time. For each one it shows the file in the
 * UI language, or else the default-language file, as an image series, a video or a PDF. Each call
 * to ShowNextDocument first pages through images and then advances the enumerator, recording the
 * document it leaves in AcceptedDocuments. When no documents remain, it sets the step to Finish
 * and raises ProcessFinished. If the device has a document timeout, the next button stays disabled
 * after each page until a one-shot timer elapses or EnableNextBtn is called.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.Timers;

namespace SyveTor.Components
{
    public partial class DeviceDocumentModule : ComponentBase, IDisposable
    {
        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; } = default!;

        [CascadingParameter]
        private DeviceProcessItem ProcessItem { get; set; } = default!;

        [Parameter]
        public EventCallback AbortRequested { get; set; }

        [Parameter]
        public EventCallback ProcessFinished { get; set; }

        private IList<Document> _documents = default!;
        private IEnumerator<Document>? _documentsEnumerator;
        private DocumentFile? _currentFile;
        private string[] _imgFiles = Array.Empty<string>();

        /// <summary>
        /// _imgIndex is the shown page out of _imgCount images, which is 1 for video and 0 for PDF.
        /// </summary>
        private DocumentViewType _viewType;
        private int _imgIndex;
        private int _imgCount;

        private bool _nextButtonEnabled;
        private System.Timers.Timer? _buttonTimer;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _documents = this.ProcessItem.Documents;
            // With no documents the step is marked Finish here, and the ShowNextDocument call
            // below finds nothing to move to and raises ProcessFinished.
            if (_documents.Count < 1)
            {
                this.ProcessItem.CurrentStep = DeviceProcessState.Finish;
            }
            _documentsEnumerator = _documents.GetEnumerator();

            if (this.ProcessItem.Device.DocumentTimeoutInSeconds > 0)
            {
                // The timeout is in seconds and the timer in milliseconds, so 10 seconds gives
                // 10000. With AutoReset false, the timer fires once per Start.
                _buttonTimer = new System.Timers.Timer(this.ProcessItem.Device.DocumentTimeoutInSeconds * 1000);
                _buttonTimer.AutoReset = false;
                _buttonTimer.Elapsed += ButtonTimerElapsed;
            }
            else
            {
                _nextButtonEnabled = true;
            }

            await this.ShowNextDocument();
        }

        /// <summary>
        /// Picks the file whose language LocaleName matches the UI culture name, otherwise the
        /// default-language file, or null if neither exists.
        /// </summary>
        private DocumentFile? CurrentFile()
        {
            var doc = _documentsEnumerator!.Current;
            return doc.Files.Any(p => p.Language.LocaleName == ProcessItem.UiCulture.Name)
                ? doc.Files.FirstOrDefault(p => p.Language.LocaleName == ProcessItem.UiCulture.Name)
                : doc.Files.FirstOrDefault(p => p.Language.IsDefault);
        }


        internal enum DocumentViewType
        {
            Pdf,
            Img,
            Mp4
        }

        private async Task ShowNextDocument()
        {
            // Images are paged first. With 3 images, the calls at index 0 and 1 move to 1 and 2,
            // and the call at index 2 moves on to the next document.
            if (_viewType == DocumentViewType.Img && _imgIndex + 1 < _imgCount)
            {
                _imgIndex++;
            }
            else
            {
                // Skips recording when there is no current document, as on the first call before
                // the enumerator has moved.
                if (_documentsEnumerator!.Current is not null)
                {
                    ProcessItem.AcceptedDocuments.Add(_documentsEnumerator.Current.Id);
                }

                if (!_documentsEnumerator!.MoveNext())
                {
                    ProcessItem.CurrentStep = DeviceProcessState.Finish;
                    await this.ProcessFinished.InvokeAsync();

                    return;
                }

                _currentFile = CurrentFile();

                if (_currentFile is not null)
                {
                    // A folder named after the file id under DocumentsDir marks an image series,
                    // and its .jpg files are used whatever the file name says. This test therefore
                    // comes before the .mp4 check.
                    var subfolder = Path.Combine(DocumentService.DocumentsDir, $"{_currentFile.Id}");
                    if (Directory.Exists(subfolder))
                    {
                        _imgFiles = Directory.GetFiles(subfolder, "*.jpg");
                        _viewType = DocumentViewType.Img;
                        _imgIndex = 0;
                        _imgCount = _imgFiles.Length;
                    }
                    else if (_currentFile.FileName.ToLower().EndsWith(".mp4"))
                    {
                        _viewType = DocumentViewType.Mp4;
                        _imgIndex = 0;
                        _imgCount = 1;
                    }
                    else
                    {
                        _viewType = DocumentViewType.Pdf;
                        _imgIndex = 0;
                        _imgCount = 0;
                    }
                }
            }

            if (_currentFile is not null)
            {
                // Each new page disables the button again, but no timer is started for video, so
                // there only EnableNextBtn turns it on. With no file to show, the button stays
                // off.
                if (ProcessItem.Device.DocumentTimeoutInSeconds > 0)
                {
                    _nextButtonEnabled = false;
                    if (_viewType != DocumentViewType.Mp4)
                    {
                        _buttonTimer!.Start();
                    }
                }
            }
            else
            {
                _nextButtonEnabled = false;
            }

            await InvokeAsync(StateHasChanged);
        }

        private void EnableNextBtn()
        {
            _buttonTimer?.Stop();
            _nextButtonEnabled = true;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, hence InvokeAsync for the
        /// re-render.
        /// </summary>
        private void ButtonTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            _buttonTimer!.Stop();
            _nextButtonEnabled = true;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stops and unhooks the timer before disposing it, so a pending elapse no longer calls
        /// back into the component.
        /// </summary>
        public void Dispose()
        {
            _documentsEnumerator?.Dispose();

            if (_buttonTimer is not null)
            {
                _buttonTimer.Stop();
                _buttonTimer.Elapsed -= ButtonTimerElapsed;
                _buttonTimer.Dispose();
            }
        }
    }
}
