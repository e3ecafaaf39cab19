using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxveLor.Client;
using IxveLor.Logic.Models;

namespace IxveLor.Logic
{
    using IxveLor.Client.Responses;

    /// <summary>
    /// Polls active emergencies every 10 seconds on a thread-pool timer and turns the results into
    /// show, new-alert and resolved events; it also relays the client's connection events.
    /// </summary>
    public class EmergencyChecker : IDisposable
    {
        private const int TimerPeriodInMilliseconds = 10000;

        private readonly ApiClient _apiClient;

        private readonly Timer _timer;

        // True while the last poll returned active emergencies
        private bool _hadPreviousEmergency;

        private IEnumerable<int> _previousEmergenciesIdList;

        // False until the first active emergency list has been reported
        private bool _wasEmergencyWindowDisplayedBefore;

        // 1 while a poll is in flight; a tick that comes meanwhile is skipped
        private int _isPolling;

        public event Action<ActiveEmergency[], bool> ActiveEmergenciesReceived;

        public event Action EmergenciesResolved;

        public event Action ConnectionLost;

        public event Action ConnectionEstablished;

        public EmergencyChecker(ApiClient apiClient)
        {
            _apiClient = apiClient;

            _apiClient.ConnectionLost += OnConnectionLost;
            _apiClient.ConnectionEstablished += OnConnectionEstablished;

            _hadPreviousEmergency = false;

            _previousEmergenciesIdList = new List<int>();

            // Created stopped; Start fires the first poll immediately.
            _timer = new Timer(GetActiveEmergenciesAsync, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            _timer?.Change(0, TimerPeriodInMilliseconds);
        }

        public void Stop()
        {
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer?.Dispose();

            _apiClient.ConnectionLost -= OnConnectionLost;
            _apiClient.ConnectionEstablished -= OnConnectionEstablished;
        }

        private bool CheckIfGotNew(IEnumerable<Client.Models.EmergencyApiModel> emergencies)
        {
            // True when any returned ID was absent from the previous poll; an empty previous list
            // makes every emergency new.
            return emergencies.Any(emergency => _previousEmergenciesIdList.All(id => id != emergency.Id));
        }

        /// <summary>
        /// Runs as async void from the timer: an exception from the request is not caught here. A
        /// tick that comes while a slow request is still in flight is skipped, so polls never
        /// overlap.
        /// </summary>
        private async void GetActiveEmergenciesAsync(object? state)
        {
            if (Interlocked.Exchange(ref _isPolling, 1) == 1)
            {
                return;
            }

            GetEmergenciesApiResponse response = await _apiClient.GetEmergenciesAsync();

            // A failed request changes nothing: the emergencies last seen stay active until a poll
            // says otherwise.
            if (!response.IsSucceeded)
            {
                Interlocked.Exchange(ref _isPolling, 0);

                return;
            }

            // A null result is treated like an empty list, so it can raise EmergenciesResolved.
            if (response.Result == null || response.Result.Length == 0)
            {
                if (_hadPreviousEmergency)
                {
                    EmergenciesResolved?.Invoke();

                    _hadPreviousEmergency = false;

                    _previousEmergenciesIdList = new List<int>();
                }
            }
            else
            {
                ActiveEmergenciesReceived?.Invoke(response.Result.Select(x => new ActiveEmergency { Id = x.Id, OrganizationName = x.OrganizationName, CategoryName = x.CategoryName }).ToArray(),
                    CheckIfGotNew(response.Result) || !_wasEmergencyWindowDisplayedBefore);

                // Deferred LINQ over the response array; it is re-enumerated on each later
                // CheckIfGotNew call.
                _previousEmergenciesIdList = response.Result.Select(emergency => emergency.Id);

                _hadPreviousEmergency = true;

                if (!_wasEmergencyWindowDisplayedBefore)
                {
                    _wasEmergencyWindowDisplayedBefore = true;
                }
            }

            Interlocked.Exchange(ref _isPolling, 0);
        }

        private void OnConnectionLost()
        {
            ConnectionLost?.Invoke();
        }

        private void OnConnectionEstablished()
        {
            ConnectionEstablished?.Invoke();
        }
    }
}
