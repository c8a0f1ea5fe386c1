/*
 * Connects this instrument to a remote mobile web service and keeps that service updated with
 * instrument status and run lists. Shortly after construction, a one-shot timer runs initialize.
 * It builds the encryption passphrase and loads the system configuration, then either logs in with
 * the stored encrypted password (retrying on a growing timer) or, when the service is enabled but
 * was never registered, calls Reconfigure to register a user and create the instrument record.
 * Reconfigure also handles configuration changes: it pushes the settings to the server, saves them
 * locally and restarts the poll timer. PollInstrumentStatus builds a StatusSummary from the
 * database, compares it with the last one sent and posts only the parts that changed, while fields
 * such as _sysCon, _error, _pollInterval and _failedAttempts are shared by these timer callbacks
 * and the internal calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;

using Microsoft.Win32;

// using TalviTo.FlowEngine.Services; (nothing declares it)
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Instrument;

using MireVo.Server.Infrastructure;
using Service = MireVo.Server.Infrastructure.WebApi.Service<MireVo.Shared.Model.Credential>;
using MireVo.Server.Infrastructure.Helpers;
using MireVo.Server.Infrastructure.WebApi;
using SampleTrackingMgr = TalviTo.Gen3.Database;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using MireVo.Shared.Model;

namespace TalviTo.Gen3.Instrument
{
    /// <summary>
    /// Owns two timers and two service clients; all work is driven by the timer callbacks and the
    /// internal Reconfigure and SendStatusUpdate calls. State lives in instance fields, and the
    /// only guard against overlapping polls is the _isStatusUpdateInProgress flag.
    /// </summary>
    internal class InstrumentMobileService
    {
        /// <summary>
        /// The parent is held through a weak reference, so this object does not keep it alive;
        /// ParentServiceControl describes what happens once it is gone.
        /// </summary>
        internal InstrumentMobileService(ServiceControl parentServiceControl, DatabaseProvider dbProvider)
        {
            _parentServiceControl = new WeakReference<ServiceControl>(parentServiceControl);
            _dbProvider = dbProvider;
            // A due time of 5 ms with an infinite period runs initialize once on a pool thread,
            // and initialize reschedules this same timer itself when a login attempt fails. Until
            // initialize has run, _sysCon is not loaded, yet Reconfigure and the poll callback
            // both read it.
            _initTimer = new Timer(initialize, null, 5, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Applies new enabled, publish and push settings and returns false on any failure, with
        /// the reason available through Error. Passing internalUpdate forces the full server round
        /// trip even when the settings match the current ones; initialize and
        /// connectToMobileService use this to register or resync. Example: asking for IsEnabled
        /// true, PushNotifications false and PublishStatus true when those are already the stored
        /// values, with internalUpdate false, returns true at once without contacting the server.
        /// </summary>
        internal bool Reconfigure(MobileServiceConfiguration configuration, bool internalUpdate = false)
        {
            bool success = true;
            try
            {
                // User logons are a precondition. The setting is a string compared
                // case-insensitively with "true", and any other value forces both the cached and
                // the requested configuration to disabled before the comparison below.
                if (_sysCon.SecurityInfo.UserManagementEnabled.ToUpper() != "TRUE")
                {
                    WorkflowMgr.LogMessage(MessageType.Warning,
                        "Instrument Mobile Service requires User Logons to be enabled.");
                    _sysCon.InstrumentMobileService.IsEnabled = false;
                    configuration.IsEnabled = false;
                }

                // When nothing changed and no update is forced, the server and file work is
                // skipped entirely.
                if (configuration.IsEnabled == _sysCon.InstrumentMobileService.IsEnabled &&
                    configuration.PushNotifications == _sysCon.InstrumentMobileService.PushNotifications &&
                    configuration.PublishStatus == _sysCon.InstrumentMobileService.PublishStatus && !internalUpdate)
                    return true;

                WorkflowMgr.LogMessage(MessageType.Information, "Instrument Mobile Service Configuration Changing");

                // A disabled service cannot publish or push, so both flags are cleared before they
                // are sent and saved.
                if (!configuration.IsEnabled)
                {
                    configuration.PushNotifications = false;
                    configuration.PublishStatus = false;
                }

                // Throws on any server or save failure, which is caught below. IsEnabled is
                // written to the configuration file only after the server record and the two flags
                // have been updated.
                updateServerConfiguration(configuration);

                if (
                    !SystemConfiguration.UpdateElementAttribute("System/InstrumentMobileService", "IsEnabled",
                        configuration.IsEnabled.ToString().ToLower(),
                        ref _error))
                    throw new Exception("Failed to save IsEnabled: " + _error);

                // Reloads so that _sysCon reflects the values just written, including
                // ServerPassword and PollInterval.
                _sysCon = nCounterServiceClient.GetConfiguration(ref _error, true);

                _isEnabled = configuration.IsEnabled;

                // The old poll timer is always dropped here; a new one is created below only when
                // the service is enabled and at least one of push or publish is on.
                if (_pollTimer != null)
                {
                    _pollTimer.Dispose();
                    _pollTimer = null;
                }

                if (configuration.IsEnabled)
                {
                    if (configuration.PushNotifications || configuration.PublishStatus)
                    {
                        WorkflowMgr.LogMessage(MessageType.Information,
                            "Starting Instrument Mobile Service status polling");

                        // Start polling status for mobile push and/or push
                        var interval = _sysCon.InstrumentMobileService.PollInterval;
                        // A PollInterval of zero falls back to 60 seconds; initialize and
                        // PollInstrumentStatus apply the same default.
                        if (interval == 0)
                        {
                            interval = 60;
                        }
                        _pollInterval = new TimeSpan(0, 0, interval);
                        // The first poll comes after one full interval and then every interval;
                        // PollInstrumentStatus may later change the period with Change.
                        _pollTimer = new Timer(PollInstrumentStatus, null, _pollInterval, _pollInterval);
                    }
                }

                WorkflowMgr.LogMessage(MessageType.Information, "Instrument Mobile Service reconfigured successfully");
            }
            catch (Exception ex)
            {
                // Only the condensed message is kept, and the caller reads it through Error.
                _error = getInnerException(ex);
                success = false;
            }

            return success;
        }

        #region Initialize

        /// <summary>
        /// Timer callback. The serial number and both key parts must be available first; each
        /// missing piece logs a warning and returns without rescheduling, so after the first
        /// one-shot run no later attempt follows. Once the configuration is loaded, one of two
        /// paths runs: with a stored ServerPassword it tries to log in, and without one it runs a
        /// forced Reconfigure when the service is enabled.
        /// </summary>
        private void initialize(object stateInfo)
        {
            try
            {
                _serialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref _error);
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    WorkflowMgr.LogMessage(MessageType.Warning, "Failed to query serial number: " + _error);
                    return;
                }

                // The mobile-service user name is the serial number with a tilde prefix, so serial
                // ABC123 gives the user ~ABC123. The same name is used for registration and for
                // every login.
                _instrumentUser = string.Format("~{0}", _serialNumber);

                // Registry.GetValue returns the supplied default when the value is missing but
                // null when the key itself is missing; in that case ToString throws and the catch
                // below logs the error.
                var keyString = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\MireVo", "EncryptionKey",
                    string.Empty).ToString();

                if (string.IsNullOrEmpty(keyString))
                {
                    WorkflowMgr.LogMessage(MessageType.Warning,
                        "Failed to read: HKEY_LOCAL_MACHINE\\SOFTWARE\\TalviTo\\MireVo\\EncryptionKey");
                    return;
                }

                var key = System.Configuration.ConfigurationManager.AppSettings["EncryptionKey"];
                if (string.IsNullOrEmpty(key))
                {
                    WorkflowMgr.LogMessage(MessageType.Warning, "Failed to read EncryptionKey from app.config");
                    return;
                }

                // This passphrase decrypts ServerPassword and ApplicationPassword and encrypts the
                // newly generated password in registerInstrumentUser.
                _cryptPass = Key.ConstructKey(keyString, key);

                _sysCon = nCounterServiceClient.GetConfiguration(ref _error, true);

                // A stored ServerPassword means the instrument user was registered earlier.
                if (!string.IsNullOrEmpty(_sysCon.InstrumentMobileService.ServerPassword))
                {
                    // Success ends the init timer for good; the poll timer, if one is needed, is
                    // started further down.
                    if (connectToMobileService())
                    {
                        _failedAttempts = 0;

                        _initTimer.Dispose();

                        _isEnabled = _sysCon.InstrumentMobileService.IsEnabled;
                    }
                    else
                    {
                        // Retries happen only while the service is enabled. The wait grows with
                        // the failure count: counts 0 to 9 wait 30 seconds, 10 to 19 wait 2
                        // minutes, and 20 onward wait 20 minutes, so the eleventh failure (count
                        // 10) reschedules at 2 minutes. The count is shared with
                        // PollInstrumentStatus and reset on any successful connection.
                        if (_sysCon.InstrumentMobileService.IsEnabled)
                        {
                            // Reattempt connection on an increased interval
                            // Start attempting every 30 seconds
                            // Then try every 2 minutes
                            // Then 20 minutes
                            if (_failedAttempts < 10)
                            {
                                _pollInterval = new TimeSpan(0, 0, 30);
                            }
                            else if (_failedAttempts < 20)
                            {
                                _pollInterval = new TimeSpan(0, 2, 0);
                            }
                            else
                            {
                                _pollInterval = new TimeSpan(0, 20, 0);
                            }

                            // Turns the one-shot timer into a periodic one with the chosen
                            // spacing, so initialize keeps running until a login succeeds or an
                            // error makes it return early.
                            _initTimer.Change(_pollInterval, _pollInterval);

                            _failedAttempts++;
                        }
                        else
                        {
                            // The service is disabled and could not connect, so no further
                            // attempts are made.
                            _initTimer.Dispose();
                        }
                    }
                }
                else
                {
                    // Instrument mobile service has not been registered
                    if (_sysCon.InstrumentMobileService.IsEnabled)
                    {
                        // The service is enabled but not registered yet. The forced Reconfigure
                        // registers the instrument user, creates the instrument record and starts
                        // the poll timer if push or publish is on.
                        var config = new MobileServiceConfiguration
                        {
                            IsEnabled = _sysCon.InstrumentMobileService.IsEnabled,
                            PublishStatus = _sysCon.InstrumentMobileService.PublishStatus,
                            PushNotifications = _sysCon.InstrumentMobileService.PushNotifications
                        };

                        if (!Reconfigure(config, true))
                        {
                            WorkflowMgr.LogMessage(MessageType.Warning,
                                "Failed to enable instrument mobile service: " + _error);
                            return;
                        }
                    }
                }

                // _isEnabled stays false if neither path set it, for example when the service is
                // unregistered and disabled.
                WorkflowMgr.LogMessage(MessageType.Information, string.Format("Instrument Mobile Service Enabled: {0}", _isEnabled));

                // Checking for an existing timer avoids creating a second one when Reconfigure has
                // already started polling.
                if (_isEnabled && _pollTimer == null)
                {
                    // Check if push or publishing is enabled
                    if (_sysCon.InstrumentMobileService.PushNotifications ||
                        _sysCon.InstrumentMobileService.PublishStatus)
                    {
                        WorkflowMgr.LogMessage(MessageType.Information,
                            "Staring Instrument Mobile Service status polling");

                        // Start polling status for mobile push or push
                        var interval = _sysCon.InstrumentMobileService.PollInterval;
                        if (interval == 0)
                        {
                            interval = 60;
                        }
                        _pollInterval = new TimeSpan(0, 0, interval);
                        _pollTimer = new Timer(PollInstrumentStatus, null, _pollInterval, _pollInterval);
                    }
                }
            }
            catch (Exception ex)
            {
                WorkflowMgr.LogMessage(MessageType.Warning,
                    string.Format("An error occured while attempting to initialize the Instrument Mobile Service. {0}",
                        getInnerException(ex)));
            }
        }

        #endregion

        #region Send Status

        /// <summary>
        /// Requests an immediate poll on a pool task, outside the timer schedule. It is ignored
        /// until a connection exists and the service is enabled, and the in-progress flag in
        /// PollInstrumentStatus drops it if a timer poll is already running.
        /// </summary>
        internal void SendStatusUpdate()
        {
            if (_isConnected && _isEnabled)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => PollInstrumentStatus(null));
            }
        }

        #endregion

        #region Poll Instrument Status

        /// <summary>
        /// Timer callback, also run by SendStatusUpdate. While connected, it builds a fresh summary
        /// and marks only what changed: the status when its string form differs or after more than
        /// 15 quiet polls, and each run list when its camel-case JSON differs. It then connects,
        /// posts, and on full success records the summary as the new baseline. A connection failure
        /// changes the timer period instead, and any exception is logged and clears the busy flag.
        /// </summary>
        private void PollInstrumentStatus(object stateInfo)
        {
            try
            {
                // The flag is a plain check-then-set, so a poll started while another is running
                // returns immediately; every exit path below clears the flag again.
                if (_isStatusUpdateInProgress)
                {
                    return;
                }

                _isStatusUpdateInProgress = true;

                // save this as the poll interval decreases on failed attempts
                var interval = _sysCon.InstrumentMobileService.PollInterval;
                if (interval == 0)
                {
                    interval = 60;
                }

                StatusSummary summary = null;

                bool sendStatus = false;
                bool sendCompleted = false;
                bool sendPending = false;

                // When not connected, no summary is built and all send flags stay false, so this
                // pass only tries to reconnect.
                if (_isConnected)
                {
                    // The baseline can be null after a reconnect pass that sent nothing; a fresh
                    // empty summary then serves as the baseline.
                    if (_lastInstrumentStatus == null)
                    {
                        _lastInstrumentStatus = new StatusSummary();
                    }

                    summary = getStatus();

                    // Quiet-poll example: after a send the counter is 0, and each unchanged poll
                    // checks and then increments it. Polls 1 to 16 therefore stay silent, and the
                    // 17th sees 16 > 15 and resends the status, about 17 minutes at the 60-second
                    // default.
                    if (summary.Status.ToString() != _lastInstrumentStatus.Status.ToString() ||
                        _elapsedIntervals > 15)
                    {
                        sendStatus = true;
                    }

                    if (summary.CompletedRunsString() != _lastInstrumentStatus.CompletedRunsString())
                    {
                        sendCompleted = true;
                    }

                    if (summary.PendingRunsString() != _lastInstrumentStatus.PendingRunsString())
                    {
                        sendPending = true;
                    }

                    // Nothing changed, so the quiet poll is counted and the timer period is left
                    // as it is.
                    if (
                        !sendStatus && !sendCompleted && !sendPending)
                    {
                        _elapsedIntervals++;
                        _isStatusUpdateInProgress = false;
                        return;
                    }
                }

                // When already authenticated, this call also reads the instrument record and may
                // resync or rewrite it, so every poll that reaches here makes at least one server
                // call.
                if (connectToMobileService())
                {
                    _isConnected = true;
                    _failedAttempts = 0;

                    // Success restores the configured period, undoing any backoff from earlier
                    // failures.
                    _pollInterval = new TimeSpan(0, 0, interval);

                    // Each post is independent: a failure logs a warning and marks the connection
                    // lost, and the later posts still run.
                    if (sendStatus)
                    {
                        try
                        {
                            AsyncHelper.RunTaskSynchronously(_mobileService.Post("mobile/api/instrumentstatus",
                                summary.Status));
                            WorkflowMgr.LogMessage(MessageType.Information,
                                "Instrument Mobile Service Status Posted to Server");
                        }
                        catch (Exception ex)
                        {
                            WorkflowMgr.LogMessage(MessageType.Warning,
                                "Failed to post InstrumentStatus to Mobile Service: " + getInnerException(ex));
                            _isConnected = false;
                        }
                    }

                    if (sendCompleted)
                    {
                        try
                        {
                            AsyncHelper.RunTaskSynchronously(_mobileService.Post("mobile/api/runs/completed",
                                summary.CompletedRuns));
                            WorkflowMgr.LogMessage(MessageType.Information, "Completed Runs Posted to Server");
                        }
                        catch (Exception ex)
                        {
                            WorkflowMgr.LogMessage(MessageType.Warning,
                                "Failed to post Completed Runs to Mobile Service: " + getInnerException(ex));
                            _isConnected = false;
                        }
                    }

                    if (sendPending)
                    {
                        try
                        {
                            AsyncHelper.RunTaskSynchronously(_mobileService.Post("mobile/api/runs/pending",
                                summary.PendingRuns));
                            WorkflowMgr.LogMessage(MessageType.Information, "Pending Runs Posted to Server");
                        }
                        catch (Exception ex)
                        {
                            WorkflowMgr.LogMessage(MessageType.Warning,
                                "Failed to post Pending Runs to Mobile Service: " + getInnerException(ex));
                            _isConnected = false;
                        }
                    }

                    // Only a pass in which every post succeeded becomes the new baseline;
                    // otherwise the next poll is treated as disconnected. On a reconnect-only pass
                    // the summary is null, which resets the baseline as noted above.
                    if (_isConnected)
                    {
                        _lastInstrumentStatus = summary;
                        _elapsedIntervals = 0;
                    }
                }
                else
                {
                    _isConnected = false;

                    // Attempt to reconnect to the server on decreased interval
                    if (_failedAttempts < 10)
                    {
                        // The retry period is scaled from the configured interval. With 60
                        // seconds, failures 1 to 10 retry every 30 seconds, 11 to 20 every 120
                        // seconds, and later ones every 1200 seconds.
                        _pollInterval = new TimeSpan(0, 0, interval / 2);
                    }
                    else if (_failedAttempts < 20)
                    {
                        _pollInterval = new TimeSpan(0, 0, interval * 2);
                    }
                    else
                    {
                        _pollInterval = new TimeSpan(0, 0, interval * 20);
                    }

                    _failedAttempts++;
                }

                _isStatusUpdateInProgress = false;

                // Applies the period chosen above to the current poll timer, for both the next due
                // time and the repeat.
                _pollTimer.Change(_pollInterval, _pollInterval);
            }
            catch (Exception ex)
            {
                // The timer period is not changed on this path, so the next poll follows the
                // previous schedule.
                WorkflowMgr.LogMessage(MessageType.Warning,
                    "An error occured during status polling for the Instrument Mobile Service. " + getInnerException(ex));
                _isStatusUpdateInProgress = false;
            }
        }

        /// <summary>
        /// Resolves the weak reference on each access; once the parent has been collected, it logs
        /// a warning and returns null.
        /// </summary>
        private ServiceControl ParentServiceControl
        {
            get
            {
                ServiceControl parentServiceControl = null;
                _parentServiceControl.TryGetTarget(out parentServiceControl);
                if (parentServiceControl == null)
                {
                    WorkflowMgr.LogMessage(MessageType.Warning, "Unable to get Parent Service Control.");
                }
                return parentServiceControl;
            }
        }

        /// <summary>
        /// Builds a full snapshot, starting from an idle status with bottle levels filled in. When
        /// the parent reports a processing time, the most recently updated processing user run
        /// supplies the name, stage, times and user and heads the pending list. If there is no such
        /// run, or no processing time, the last completed runs are used instead. Runs in the
        /// created state are then appended to the pending list, newest update first.
        /// </summary>
        private StatusSummary getStatus()
        {
            var summary = new StatusSummary();

            // default status
            summary.Status.Status = "Instrument Idle";
            summary.PendingRuns.Clear();

            getBottleStatus(summary.Status);

            var currentTime = ParentServiceControl.GetCurrentProcessingTime();
            if (currentTime != null)
            {
                summary.Status.PercentComplete = currentTime.PercentComplete;
                // Times sent to the server pass through ToUniversalTime and
                // TimeCorrection.CorrectUtc, while the remaining time is computed against local
                // DateTime.Now.
                summary.Status.EstimatedCompletion = TimeCorrection.CorrectUtc(currentTime.EstimatedTimeComplete.ToUniversalTime());
                summary.Status.EstimatedRemaining = (currentTime.EstimatedTimeComplete - DateTime.Now);

                // check if there is a run in progress
                var filter = new SampleTrackingMgr.RunQueryFilter
                {
                    RunTypeFilter = SampleTrackingMgr.RunType.User,
                    SortDescending = true,
                    SortType = SampleTrackingMgr.RunSortFields.UpdatedDate,
                    StatusFilter = SampleTrackingMgr.RunStatusFilters.Processing,
                };
                // Sorted by last update, descending, so First is the most recently updated
                // processing run.
                var result = _dbProvider.GetRuns(filter);
                if (result != null && result.Runs != null && result.TotalRecords > 0)
                {
                    // Only this run is reported as in progress, even if the query returns more
                    // than one.
                    var run = result.Runs.First();

                    var pendingRun = new MireVo.Shared.Model.Run
                    {
                        CurrentStage = run.Status.ToString(),
                        InitiatedByUser = run.UserInfo.Name,
                        Name = run.Name,
                        RunCreated = TimeCorrection.CorrectUtc(run.CreatedDate.ToUniversalTime()),
                        RunUpdated = TimeCorrection.CorrectUtc(run.UpdatedDate.ToUniversalTime()),
                    };
                    summary.PendingRuns.Add(pendingRun);

                    summary.Status.RunName = run.Name;
                    summary.Status.CurrentStage = run.CurrentProcess.Trim();
                    summary.Status.Status = run.ParentStatusStr;
                    summary.Status.RunUpdated = TimeCorrection.CorrectUtc(run.UpdatedDate.ToUniversalTime());
                    summary.Status.RunCreated = TimeCorrection.CorrectUtc(run.CreatedDate.ToUniversalTime());
                    summary.Status.Comments = run.Comments;
                    summary.Status.InitiatedByUser = run.UserInfo.Name;

                    // get the time this run was started
                    var started = _dbProvider.GetRunProcessStartTime(run.Name, (Services.SampleTrackingMgr.StatusClassType)SampleTrackingMgr.StatusClassType.RunInProgress);
                    // The lookup converts the database enum value to the service enum by its
                    // numeric value. A result of MinValue means no start time was found and leaves
                    // RunStarted unset.
                    if (started != DateTime.MinValue)
                    {
                        summary.Status.RunStarted = TimeCorrection.CorrectUtc(started.ToUniversalTime());
                    }
                }
                else
                {
                    getStatusByLastCompletedRun(summary);
                }
            }
            else
            {
                getStatusByLastCompletedRun(summary);
            }

            // Pending runs here are those created but not yet processing; they follow the
            // in-progress run, if there is one.
            var pendingRunsFilter = new SampleTrackingMgr.RunQueryFilter
            {
                RunTypeFilter = SampleTrackingMgr.RunType.User,
                SortDescending = true,
                SortType = SampleTrackingMgr.RunSortFields.UpdatedDate,
                StatusFilter = SampleTrackingMgr.RunStatusFilters.Created
            };
            var pendingRunsResult = _dbProvider.GetRuns(pendingRunsFilter);
            if (pendingRunsResult != null)
            {
                // Every returned run is added, in the order the query returns them.
                foreach (var run in pendingRunsResult.Runs)
                {
                    var pendingRun = new MireVo.Shared.Model.Run
                    {
                        CurrentStage = run.Status.ToString(),
                        InitiatedByUser = run.UserInfo.Name,
                        Name = run.Name,
                        RunCreated = TimeCorrection.CorrectUtc(run.CreatedDate.ToUniversalTime()),
                        RunUpdated = TimeCorrection.CorrectUtc(run.UpdatedDate.ToUniversalTime()),
                    };
                    summary.PendingRuns.Add(pendingRun);
                }
            }

            return summary;
        }

        /// <summary>
        /// Finds the lowest runs-left among reagent bottles, the lowest among waste bottles and the
        /// earliest reagent expiry. The value -999 marks that no bottle of that kind has been seen;
        /// if a kind has no bottles, -999 is written to the status as is, while a null monitor list
        /// leaves both counts at 0. Example: reagent bottles with 12 and 7 runs left and one waste
        /// bottle with 30 give ReagentRuns 7 and WasteRuns 30.
        /// </summary>
        private void getBottleStatus(InstrumentStatus status)
        {
            int minReagentRuns = -999;
            DateTime? minReagentExpiration = null;
            int minWasteRuns = -999;

            // Zero them out to ensure validity
            status.ReagentRuns = 0;
            status.WasteRuns = 0;

            var monitors = _dbProvider.GetBottleMonitorsByInstrument();
            if (monitors != null)
            {
                foreach (var bottleMonitor in monitors)
                {
                    // Every bottle type other than Waste counts as reagent.
                    if (bottleMonitor.BottleTypeInfo.Type != SampleTrackingMgr.BottleClassType.Waste)
                    {
                        if (minReagentRuns == -999 || bottleMonitor.RunsLeft < minReagentRuns)
                        {
                            minReagentRuns = bottleMonitor.RunsLeft;
                        }

                        if (!minReagentExpiration.HasValue ||
                            bottleMonitor.BarcodeInfo.ExpirationDate < minReagentExpiration.Value)
                        {
                            minReagentExpiration = bottleMonitor.BarcodeInfo.ExpirationDate;
                        }

                        // Zero days since replacement skips the lifetime check. Lifetime example:
                        // with a 30-day limit and a bottle replaced 10 days ago, it expires 20
                        // days from now, and that date, truncated to midnight, wins when it is
                        // earlier than the barcode date.
                        if (bottleMonitor.DaysSinceReplaced != 0)
                        {
                            var lifetimeDaysRemaining = (bottleMonitor.LifeTimeDaysLimit - bottleMonitor.DaysSinceReplaced);
                            var lifetimeExpiration = DateTime.Now.AddDays(lifetimeDaysRemaining);
                            if (lifetimeExpiration < minReagentExpiration)
                            {
                                minReagentExpiration = new DateTime(lifetimeExpiration.Year, lifetimeExpiration.Month, lifetimeExpiration.Day);
                            }
                        }
                    }
                    else
                    {
                        if (minWasteRuns == -999 || bottleMonitor.RunsLeft < minWasteRuns)
                        {
                            minWasteRuns = bottleMonitor.RunsLeft;
                        }
                    }
                }

                status.ReagentRuns = minReagentRuns;
                status.WasteRuns = minWasteRuns;
                if (minReagentExpiration.HasValue)
                {
                    // Set only when at least one reagent bottle was seen; otherwise
                    // ReagentExpiration keeps its default.
                    status.ReagentExpiration =
                        TimeCorrection.CorrectUtc(minReagentExpiration.Value.ToUniversalTime());
                }
            }
            else
            {
                WorkflowMgr.LogMessage(MessageType.Warning, "Failed to get bottle monitors." + _dbProvider.Error);
            }
        }

        /// <summary>
        /// Fills the status from the most recently updated completed run and lists the first page
        /// of up to 10 completed runs, newest first. When none are found, it writes placeholders:
        /// an empty name, comments and user, the stage "Run complete", and both dates set to now.
        /// </summary>
        private void getStatusByLastCompletedRun(StatusSummary summary)
        {
            // The list is cleared first so it reflects only this query.
            summary.CompletedRuns.Clear();

            var filter = new SampleTrackingMgr.RunQueryFilter
            {
                RunTypeFilter = SampleTrackingMgr.RunType.User,
                SortType = SampleTrackingMgr.RunSortFields.UpdatedDate,
                SortDescending = true,
                StatusFilter = SampleTrackingMgr.RunStatusFilters.Complete,
                CurrentPageNumber = 1,
                RecordsPerPage = 10
            };
            var result = _dbProvider.GetRuns(filter);
            if (result != null && result.Runs != null && result.TotalRecords > 0)
            {
                var run = result.Runs.First();

                summary.Status.RunName = run.Name;
                summary.Status.CurrentStage = run.CurrentProcess.Trim();
                summary.Status.RunUpdated = TimeCorrection.CorrectUtc(run.UpdatedDate.ToUniversalTime());
                summary.Status.RunCreated = TimeCorrection.CorrectUtc(run.CreatedDate.ToUniversalTime());
                summary.Status.Comments = run.Comments;
                summary.Status.InitiatedByUser = run.UserInfo.Name;

                foreach (var sRun in result.Runs)
                {
                    var completedRun = new MireVo.Shared.Model.Run
                    {
                        CurrentStage = sRun.Status.ToString(),
                        InitiatedByUser = sRun.UserInfo.Name,
                        Name = sRun.Name,
                        RunCreated = TimeCorrection.CorrectUtc(sRun.CreatedDate.ToUniversalTime()),
                        RunUpdated = TimeCorrection.CorrectUtc(sRun.UpdatedDate.ToUniversalTime()),
                    };
                    summary.CompletedRuns.Add(completedRun);
                }
            }
            else
            {
                summary.Status.RunName = string.Empty;
                summary.Status.CurrentStage = "Run complete";
                summary.Status.RunUpdated = TimeCorrection.CorrectUtc(DateTime.UtcNow);
                summary.Status.RunCreated = TimeCorrection.CorrectUtc(DateTime.UtcNow);
                summary.Status.Comments = string.Empty;
                summary.Status.InitiatedByUser = string.Empty;
            }
        }


        #endregion Poll Instrument Status

        #region Register/Registration

        /// <summary>
        /// Returns whether the service can be used. If not authenticated, it decrypts the stored
        /// password and logs in, failing if the password is missing or the login fails or throws.
        /// If already authenticated, it reads this instrument's record and reconciles it with the
        /// local settings, either through a forced Reconfigure when the server's sync or push flags
        /// differ or by writing the record back unchanged.
        /// </summary>
        private bool connectToMobileService()
        {
            if (!AsyncHelper.RunTaskSynchronously(_mobileService.AuthTokenManager.IsAuthenticated()))
            {
                // Not authenticated
                if (string.IsNullOrEmpty(_sysCon.InstrumentMobileService.ServerPassword))
                {
                    WorkflowMgr.LogMessage(MessageType.Warning, "Instrument Mobile Service ServerPassword is missing");
                    _isConnected = false;
                    return false;
                }

                // Decrypt the password
                var password = MireVo.Server.Infrastructure.Helpers
                    .Cryptography.Decrypt(_sysCon.InstrumentMobileService.ServerPassword, _cryptPass);

                WorkflowMgr.LogMessage(MessageType.Information, "Logon to the Mobile Service");

                // Login to the mobile services
                try
                {
                    if (!AsyncHelper.RunTaskSynchronously(_mobileService.AuthTokenManager.Login(_instrumentUser,
                        password)))
                    {
                        WorkflowMgr.LogMessage(MessageType.Warning, "Login to Mobile Service failed.");
                        _isConnected = false;
                        return false;
                    }
                    _isConnected = true;
                }
                catch (Exception ex)
                {
                    WorkflowMgr.LogMessage(MessageType.Warning,
                        "Unable to logon to Mobile Service: " + getInnerException(ex));
                    _isConnected = false;
                    return false;
                }
            }
            else
            {
                // Already logged on
                // Check for Instrument
                var url = string.Format("mobile/api/instruments/{0}", _serialNumber);
                MireVo.Shared.Model.Instrument instrument = null;
                try
                {
                    instrument = AsyncHelper.RunTaskSynchronously(_mobileService.Get<MireVo.Shared.Model.Instrument>(url));
                }
                catch (Exception ex)
                {
                    WorkflowMgr.LogMessage(MessageType.Warning,
                        "Unable to read instrument record: " + getInnerException(ex));
                    return false;
                }

                // Changes only the in-memory configuration: a disabled service is treated as
                // publishing and pushing nothing. This drives both the timer disposal below and
                // the comparison with the server record.
                if (!_sysCon.InstrumentMobileService.IsEnabled)
                {
                    _sysCon.InstrumentMobileService.PublishStatus = false;
                    _sysCon.InstrumentMobileService.PushNotifications = false;
                }

                if (!_sysCon.InstrumentMobileService.PublishStatus &&
                    !_sysCon.InstrumentMobileService.PushNotifications && _pollTimer != null)
                {
                    // With nothing to publish or push, the poll timer is stopped.
                    _pollTimer.Dispose();
                    _pollTimer = null;
                }

                // The server flags differ from the local ones, so the local settings win:
                // Reconfigure logs out, logs in again and rewrites the server record.
                if ((instrument.SyncStatus != _sysCon.InstrumentMobileService.PublishStatus) ||
                    (instrument.PushNotifications !=
                     _sysCon.InstrumentMobileService.PushNotifications))
                {
                    // Sync configuration
                    var config = new MobileServiceConfiguration
                    {
                        IsEnabled = _sysCon.InstrumentMobileService.IsEnabled,
                        PublishStatus = _sysCon.InstrumentMobileService.PublishStatus,
                        PushNotifications = _sysCon.InstrumentMobileService.PushNotifications
                    };

                    if (!Reconfigure(config, true))
                    {
                        WorkflowMgr.LogMessage(MessageType.Warning, "Unable to sync configuration: " + _error);
                        return false;
                    }
                }
                else
                {
                    var instrumentIdUrl = string.Format("mobile/api/instruments/{0}", instrument.InstrumentID);
                    // The flags already match, so the record is written back as it was read.
                    if (!AsyncHelper.RunTaskSynchronously(_mobileService.Put(instrumentIdUrl, instrument)))
                    {
                        WorkflowMgr.LogMessage(MessageType.Warning,
                            "Failed to update this Instrument with the Mobile Service");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Throws on any failure so that Reconfigure can report it. The steps run in order: both
        /// clients log out, and the instrument user is registered if no password is stored yet. A
        /// fresh login follows, and the instrument record is fetched by serial number and then
        /// created or updated with the requested flags. Only after that are PublishStatus and
        /// PushNotifications saved to the configuration file.
        /// </summary>
        private void updateServerConfiguration(MobileServiceConfiguration configuration)
        {
            WorkflowMgr.LogMessage(MessageType.Information, "Changing Instrument Mobile Service Configuration");

            // Logging out first makes the login below run even if a token is already held.
            _mobileService.AuthTokenManager.Logout();
            _authService.AuthTokenManager.Logout();

            if (string.IsNullOrEmpty(_sysCon.InstrumentMobileService.ServerPassword))
            {
                registerInstrumentUser(configuration);
                // registerInstrumentUser saves the encrypted password to the configuration file,
                // and it is read back from there into the cached configuration.
                _sysCon.InstrumentMobileService.ServerPassword = SystemConfiguration.GetElementAttribute(
                    "System/InstrumentMobileService",
                    "ServerPassword",
                    ref _error);
            }

            // A password that is still empty means registration did not store one.
            if (string.IsNullOrEmpty(_sysCon.InstrumentMobileService.ServerPassword))
            {
                throw new Exception("Instrument Mobile Service ServerPassword is missing");
            }

            // Decrypt the password
            var password = MireVo.Server.Infrastructure.Helpers
                .Cryptography.Decrypt(_sysCon.InstrumentMobileService.ServerPassword, _cryptPass);

            WorkflowMgr.LogMessage(MessageType.Information, "Logon to the Mobile Service");

            // Login to the mobile services
            if (!AsyncHelper.RunTaskSynchronously(_mobileService.AuthTokenManager.Login(_instrumentUser, password)))
            {
                throw new Exception("Login to Mobile Service failed.");
            }

            WorkflowMgr.LogMessage(MessageType.Information,
                "Attempt to get this instrument from the Mobile Service");

            // Check if we have an instrument
            var url = string.Format("mobile/api/instruments/{0}", _serialNumber);
            MireVo.Shared.Model.Instrument instrument = null;
            try
            {
                instrument = AsyncHelper.RunTaskSynchronously(_mobileService.Get<MireVo.Shared.Model.Instrument>(url));
            }
            catch (System.Web.Http.HttpResponseException ex)
            {
                // A 404 means the instrument has no record yet; instrument stays null and a record
                // is created below. Any other HTTP error status propagates.
                if (ex.Response.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    throw;
                }
            }

            if (instrument == null)
            {
                // does not exist
                WorkflowMgr.LogMessage(MessageType.Information,
                    "Instrument not found. Creating new Instrument with Mobile Service");

                // New records are named after this machine's host name and keyed by serial number.
                instrument = new MireVo.Shared.Model.Instrument
                {
                    Name = System.Net.Dns.GetHostName(),
                    SerialNumber = _serialNumber,
                    PushNotifications = configuration.PushNotifications,
                    SyncStatus = configuration.PublishStatus
                };
                if (!AsyncHelper.RunTaskSynchronously(_mobileService.Post("mobile/api/instruments", instrument)))
                {
                    throw new Exception("Failed to add this Instrument to the Mobile Service");
                }
            }
            else
            {
                // update instrument
                WorkflowMgr.LogMessage(MessageType.Information, "Instrument found. Updating...");

                // The existing record keeps its ID and other fields; only the two flags are
                // replaced before the PUT to its ID URL.
                instrument.PushNotifications = configuration.PushNotifications;
                instrument.SyncStatus = configuration.PublishStatus;
                var instrumentIdUrl = string.Format("mobile/api/instruments/{0}", instrument.InstrumentID);
                if (!AsyncHelper.RunTaskSynchronously(_mobileService.Put(instrumentIdUrl, instrument)))
                {
                    throw new Exception("Failed to update this Instrument with the Mobile Service");
                }
            }

            // Save the current value to system config
            if (
                !SystemConfiguration.UpdateElementAttribute("System/InstrumentMobileService", "PublishStatus",
                    configuration.PublishStatus.ToString().ToLower(), ref _error))
                throw new Exception("Failed to save PublishStatus: " + _error);
            // The flags are stored as lowercase "true" or "false" strings, and a save failure
            // throws after the server record has already been changed.
            if (
                !SystemConfiguration.UpdateElementAttribute("System/InstrumentMobileService", "PushNotifications",
                    configuration.PushNotifications.ToString().ToLower(),
                    ref _error))
                throw new Exception("Failed to save PushNotifications: " + _error);

            WorkflowMgr.LogMessage(MessageType.Information, "Instrument configuration updated successfuly.");
        }

        /// <summary>
        /// Creates the instrument user with the authentication service and stores its password. A
        /// random 15-character password is generated, and the application secret comes from
        /// decrypting the ApplicationPassword setting with _cryptPass. The request is signed with
        /// an HMAC over the application identifier and user name joined by a vertical bar. The
        /// generated password is encrypted with _cryptPass and saved as ServerPassword only after
        /// registration succeeds.
        /// </summary>
        private void registerInstrumentUser(MobileServiceConfiguration configuration)
        {
            WorkflowMgr.LogMessage(MessageType.Information, "Registering with Authentication Service");

            var password = Key.CreateRandomPassword(15);

            var app = System.Configuration.ConfigurationManager.AppSettings["ApplicationPassword"];
            if (string.IsNullOrEmpty(app))
            {
                throw new Exception("Failed to read ApplicationPassword from app.config");
            }
            var sig = Cryptography.Decrypt(app, _cryptPass);

            var id = System.Configuration.ConfigurationManager.AppSettings["ApplicationIdentifier"];
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception("Failed to read ApplicationIdentifier from app.config");
            }

            // ApplicationIdentifier must parse as a GUID, or the Guid constructor throws before
            // anything is sent. Example: identifier G and user ~ABC123 give the signed text
            // "G|~ABC123".
            var newUser = new NewUser()
            {
                FirstName = "Sprint",
                LastName = _serialNumber,
                Password = password,
                PrimaryRole = "SprintInstrument",
                UserName = _instrumentUser,
                RequestingApplication = new RequestingApplication()
                {
                    Identifier = new Guid(id),
                    Signature =
                        HmacSignature.CreateSignature(string.Format("{0}|{1}", id, _instrumentUser), sig)
                }
            };

            if (!AsyncHelper.RunTaskSynchronously(_authService.Post("api/user/register", newUser)))
            {
                throw new Exception("Failed to register with the Authorization Service.");
            }

            WorkflowMgr.LogMessage(MessageType.Information, "Successfully registered");

            if (
                !SystemConfiguration.UpdateElementAttribute("System/InstrumentMobileService", "ServerPassword",
                    Cryptography.Encrypt(password, _cryptPass), ref _error))
                throw new Exception("Failed to save Service Password: " + _error);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Produces a short text for logs and for Error. An HTTP response exception yields the
        /// response's text; otherwise the message comes from the innermost exception, following at
        /// most two levels down. Example: an outer exception wrapping A, which wraps B, which wraps
        /// C, yields B's message.
        /// </summary>
        private string getInnerException(Exception ex)
        {
            if (ex == null)
            {
                return "No Exception";
            }

            var responseException = ex as System.Web.Http.HttpResponseException;
            if (responseException != null)
            {
                // This exception has a response, which is specific
                return responseException.Response.ToString();
            }

            var errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                errorMessage = ex.InnerException.Message;
                if (ex.InnerException.InnerException != null)
                {
                    errorMessage = ex.InnerException.InnerException.Message;
                }
            }

            return errorMessage;
        }

        #endregion

        #region Members

        /// <summary>
        /// Holds a snapshot of what was or will be posted: the instrument status and the completed
        /// and pending run lists, all created empty. The two string methods serialize a list as
        /// camel-case JSON and are used only to decide whether that list changed since the last
        /// post.
        /// </summary>
        private class StatusSummary
        {
            private InstrumentStatus _status;
            private IList<MireVo.Shared.Model.Run> _completedRuns;
            private IList<MireVo.Shared.Model.Run> _pendingRuns;

            internal StatusSummary()
            {
                _status = new InstrumentStatus();
                _completedRuns = new List<MireVo.Shared.Model.Run>();
                _pendingRuns = new List<MireVo.Shared.Model.Run>();
            }

            internal InstrumentStatus Status
            {
                get { return _status; }
            }

            internal IList<MireVo.Shared.Model.Run> CompletedRuns
            {
                get { return _completedRuns; }
            }

            internal IList<MireVo.Shared.Model.Run> PendingRuns
            {
                get { return _pendingRuns; }
            }

            /// <summary>
            /// Equal lists in the same order give equal strings, so a change in order also counts
            /// as a change.
            /// </summary>
            internal string CompletedRunsString()
            {
                var settings = new JsonSerializerSettings();
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                return JsonConvert.SerializeObject(_completedRuns, settings);
            }

            internal string PendingRunsString()
            {
                var settings = new JsonSerializerSettings();
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                return JsonConvert.SerializeObject(_pendingRuns, settings);
            }
        }

        /// <summary>
        /// _initTimer drives initialize until a connection is made. _pollTimer drives
        /// PollInstrumentStatus; Reconfigure recreates it, and either Reconfigure or
        /// connectToMobileService may dispose it.
        /// </summary>
        private Timer _initTimer;
        private Timer _pollTimer;

        /// <summary>
        /// Filled by reference by configuration and client calls and by Reconfigure's catch block;
        /// it holds the latest failure text, not one tied to a specific call.
        /// </summary>
        private string _error;

        private string _serialNumber;
        /// <summary>
        /// Passphrase built in initialize; unset until then.
        /// </summary>
        private string _cryptPass;
        private string _instrumentUser;

        /// <summary>
        /// _isEnabled mirrors the saved IsEnabled after initialize or Reconfigure. _isConnected is
        /// set by a successful login or poll and cleared by a failed login or post.
        /// </summary>
        private bool _isEnabled;
        private bool _isConnected;
        private bool _isStatusUpdateInProgress;

        internal string Error
        {
            get
            {
                return _error;
            }
        }

        /// <summary>
        /// Counts quiet polls since the last full send; it is reset when a poll posts everything
        /// successfully.
        /// </summary>
        private int _elapsedIntervals;
        /// <summary>
        /// Shared by the backoff logic in initialize and PollInstrumentStatus; reset to zero on a
        /// successful connection.
        /// </summary>
        private int _failedAttempts;

        /// <summary>
        /// Also shared: the current period of whichever timer last set it.
        /// </summary>
        private TimeSpan _pollInterval;

        /// <summary>
        /// Baseline for change detection; PollInstrumentStatus shows when it becomes null.
        /// </summary>
        private StatusSummary _lastInstrumentStatus = new StatusSummary();

        private AuthenticationService _authService = new AuthenticationService(true);
        private MobileService _mobileService = new MobileService(true);

        /// <summary>
        /// Cached system configuration, reloaded after saves. Reconfigure and
        /// connectToMobileService change some of its flags in memory without saving them.
        /// </summary>
        private SystemConfiguration _sysCon;
        private WeakReference<ServiceControl> _parentServiceControl;
        private DatabaseProvider _dbProvider;

        #endregion
    }
}
