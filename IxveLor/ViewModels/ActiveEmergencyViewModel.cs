/*
 * Holds one emergency row for the alert window, with a details section that can be toggled and a
 * loading state. Setting DetailsLoading to true starts a dispatcher timer that cycles Details
 * through a "Loading" text every 100 ms until DetailsLoading goes false. Setting DetailsLoaded to
 * true forces DetailsLoading off, and the timer stops on its next tick. Once DetailsLoaded is
 * true, any later attempt to set DetailsLoading to true becomes false, so loading never restarts
 * for that row.
 */
using Serilog;
using IxveLor.ViewModels.Base;
using System;
using System.Windows.Threading;

namespace IxveLor.ViewModels
{
    public class ActiveEmergencyViewModel : BaseViewModel
    {
        private int _id;
        private string _organizationName;
        private string _categoryName;
        private string _details;
        private bool _detailsVisible;
        private bool _detailsLoading;
        private bool _detailsLoaded;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
        public string OrganizationName
        {
            get => _organizationName;
            set
            {
                _organizationName = value;
                OnPropertyChanged(nameof(OrganizationName));
            }
        }
        public string CategoryName
        {
            get => _categoryName;
            set
            {
                _categoryName = value;
                OnPropertyChanged(nameof(CategoryName));
            }
        }
        public string Details
        {
            get => _details;
            set
            {
                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        public bool DetailsVisible
        {
            get => _detailsVisible;
            set
            {
                _detailsVisible = value;
                OnPropertyChanged(nameof(DetailsVisible));
                OnPropertyChanged(nameof(ButtonContent));
            }
        }

        public bool DetailsLoading
        {
            get => _detailsLoading;
            set
            {
                // A row whose details are already loaded never goes back into the loading state;
                // the incoming value is replaced by false.
                _detailsLoading = DetailsLoaded ? false : value;
                OnPropertyChanged(nameof(DetailsLoading));

                if (_detailsLoading)
                {
                    Log.Information("Loading details for emergency {Id}...", Id);

                    // Each set to true starts another timer, even while one is already running.
                    StartLoadingDetails();
                }
            }
        }

        public bool DetailsLoaded
        {
            get => _detailsLoaded;
            set
            {
                _detailsLoaded = value;
                OnPropertyChanged(nameof(DetailsLoaded));

                if (_detailsLoaded)
                {
                    Log.Information("Details for emergency {Id} loaded successfully.", Id);
                    // Clearing the loading flag is what lets the running timer stop at its next
                    // tick.
                    DetailsLoading = false;
                }
            }
        }

        /// <summary>
        /// Arrow glyph for the details toggle; the DetailsVisible setter raises the change for this
        /// property too.
        /// </summary>
        public string ButtonContent => DetailsVisible ? "▲" : "▼";

        private void StartLoadingDetails()
        {
            var loadingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };

            // The timer stops itself once loading ends, when details load or the request fails.
            // Until then it keeps rewriting Details every 100 ms.
            loadingTimer.Tick += (s, e) =>
            {
                if (!DetailsLoading)
                {
                    loadingTimer.Stop();
                }
                else
                {
                    UpdateLoadingText();
                }
            };

            loadingTimer.Start();
        }

        private void UpdateLoadingText()
        {
            var possibleLoadingTexts = new[] { "Loading", "Loading.", "Loading..", "Loading..." };

            // The current Details text picks the step. Any text not in the list, such as null or
            // loaded details, gives -1 and restarts at "Loading".
            var currentIndex = Array.IndexOf(possibleLoadingTexts, Details);

            if (currentIndex == -1)
            {
                Details = possibleLoadingTexts[0];
            }
            else
            {
                // Wraps around: after "Loading..." at index 3, (3 + 1) % 4 = 0 gives "Loading"
                // again.
                var nextIndex = (currentIndex + 1) % possibleLoadingTexts.Length;
                Details = possibleLoadingTexts[nextIndex];
            }
        }
    }
}
