/*
 * Answers questions about fluid bottles (present, low, waste full) by requesting a bottle level
 * status from a system interface board and reading its sensor bits and error codes. Each public
 * method calls GetBottleStatus, which starts an asynchronous request and blocks until the callback
 * reports success or failure; a failure becomes an exception that the public method turns into
 * RESULT_BOTTLE_READER_ERROR. IsBottleLow and IsWasteBottleFull first look in the response's error
 * list for a sensor failure, then for a missing bottle, and query once more before giving up. The
 * board connection lives in a static field, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.SystemLib
{
	internal class BottleManager
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(BottleManager));
		/// <summary>
		/// Static and replaced on each constructor call, so the simulate flag of the most recently
		/// built BottleManager decides which interface all instances use.
		/// </summary>
		private static ISystemInterface _systemInterface;
        public BottleManager(bool simulate)
        {
            _systemInterface = (simulate) ? (ISystemInterface) new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
            
        }

        /// <summary>
        /// Sets isLow and returns a result. A sensor failure takes precedence over a missing
        /// bottle, and a missing bottle is retried once with a fresh status before
        /// RESULT_BOTTLE_NOT_DETECTED is returned. If the status is null, isLow stays false and the
        /// result is still success. Example: a first response listing BufferBottleNotDetected and a
        /// second without it goes on to read CHAMBER_1 from the second response.
        /// </summary>
        public RESULT IsBottleLow(BOTTLE_TYPE bottle, out bool isLow)
        {
	        isLow = false;
	        try
	        {
                var bottleStatus = GetBottleStatus();

                if (bottleStatus != null)
                {
                    //Validate response is free of sensor error codes
                    if (BottleSensorFailureDetected(bottle, bottleStatus.Errors))
                    {
                        return RESULT.RESULT_BOTTLE_SENSOR_ERROR;
                    }
                    else if (BottleNotDetected(bottle, bottleStatus.Errors))//re-send if bottle is missing.
                    {
                        bottleStatus = GetBottleStatus();
                        if (BottleNotDetected(bottle, bottleStatus.Errors))
                        {
                            return RESULT.RESULT_BOTTLE_NOT_DETECTED;
                        }
                    }

                    // Buffer, EtOH and bleach map to chambers 1, 2 and 3; a bottle type outside
                    // these four cases leaves isLow false.
                    switch (bottle)
                    {
                        case BOTTLE_TYPE.BOTTLE_TYPE_BUFFER:
                            isLow = bottleStatus.FluidIsTooLow(BottleLevelStatusResponse.BottleSensorMask.CHAMBER_1);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_ETOH:
                            isLow = bottleStatus.FluidIsTooLow(BottleLevelStatusResponse.BottleSensorMask.CHAMBER_2);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_BLEACH:
                            isLow = bottleStatus.FluidIsTooLow(BottleLevelStatusResponse.BottleSensorMask.CHAMBER_3);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_WASTE:
                            isLow = !bottleStatus.WasteIsTooHigh(); //Waste is considered low when it's not full.
                            break;
                    }
                }
	        }
	        catch (Exception ex)
	        {
		        // The exception message serves as the format string, with the bottle type appended
		        // after a colon.
		        Logger.ErrorFormat(ex.Message + ":{0}", bottle);
		        return RESULT.RESULT_BOTTLE_READER_ERROR;
	        }
	        return RESULT.RESULT_SUCCESS;
        }

        /// <summary>
        /// Same check-and-retry order as IsBottleLow, fixed to the waste bottle; isFull is the
        /// plain WasteIsTooHigh value, the inverse of what IsBottleLow reports for waste.
        /// </summary>
        public RESULT IsWasteBottleFull(out bool isFull)
        {
            isFull = false;
            try
            {
                var bottleStatus = GetBottleStatus();
                if (bottleStatus != null)
                {
                    //Validate response is free of sensor error codes
                    if (BottleSensorFailureDetected(BOTTLE_TYPE.BOTTLE_TYPE_WASTE, bottleStatus.Errors))
                    {
                        return RESULT.RESULT_BOTTLE_SENSOR_ERROR;
                    }
                    else if (BottleNotDetected(BOTTLE_TYPE.BOTTLE_TYPE_WASTE, bottleStatus.Errors))
                    {//re-send the attempt to read if bottle is missing.
                        bottleStatus = GetBottleStatus();
                        if (BottleNotDetected(BOTTLE_TYPE.BOTTLE_TYPE_WASTE, bottleStatus.Errors))
                        {
                            return RESULT.RESULT_BOTTLE_NOT_DETECTED;
                        }
                    }
                    isFull = bottleStatus.WasteIsTooHigh();
                }
            }
            catch (Exception ex)
			{
		        Logger.Error(ex.Message);
		        return RESULT.RESULT_BOTTLE_READER_ERROR;
            }
            return RESULT.RESULT_SUCCESS;
        }

		/// <summary>
		/// Unlike the level checks, this reads the bottle-presence bits directly and ignores the
		/// error list, so a sensor failure code does not change the answer. isPresent stays false
		/// when the status is null or the type is unmatched.
		/// </summary>
		public RESULT IsBottlePresent(BOTTLE_TYPE bottle, out bool isPresent)
		{
			isPresent = false;
			try
			{
                var bottleStatus = GetBottleStatus();

                if (bottleStatus != null)
                {
                    switch (bottle)
                    {
                        case BOTTLE_TYPE.BOTTLE_TYPE_BUFFER:
                            isPresent = !bottleStatus.BottleAbsent(BottleLevelStatusResponse.BottleSensorMask.BUFFERBOTTLE);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_ETOH:
                            isPresent = !bottleStatus.BottleAbsent(BottleLevelStatusResponse.BottleSensorMask.ETOHBOTTLE);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_BLEACH:
                            isPresent = !bottleStatus.BottleAbsent(BottleLevelStatusResponse.BottleSensorMask.BLEACHBOTTLE);
                            break;
                        case BOTTLE_TYPE.BOTTLE_TYPE_WASTE:
                            isPresent = !bottleStatus.BottleAbsent(BottleLevelStatusResponse.BottleSensorMask.WASTEBOTTLE);
                            break;
                    }
                }
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				return RESULT.RESULT_BOTTLE_READER_ERROR;
			}
			return RESULT.RESULT_SUCCESS;
		}

        /// <summary>
        /// Turns the callback-based GetBottleLevelStatus into a blocking call: the delegate sets
        /// one of two captured flags and stores the response, while the caller checks the flags and
        /// sleeps 1 ms between checks. There is no time limit, so if the callback never reports
        /// SUCCESS, FAILURE or INTERRUPTED, this method keeps waiting. Any other state only
        /// replaces bottleData and the wait goes on.
        /// </summary>
        private static BottleLevelStatusResponse GetBottleStatus()
        {
            bool completedSuccessfully = false;
            bool completedFailed = false;
            BottleLevelStatusResponse bottleData = null;
            // Make the call
            _systemInterface.GetBottleLevelStatus
                    (
                        delegate(BottleLevelStatusResponse response)
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.SUCCESS:

                                    completedSuccessfully = true;
                                    break;

                                case AsyncResponse.State.INTERRUPTED:
                                case AsyncResponse.State.FAILURE:

                                    completedFailed = true;
                                    break;
                            }

                            // Stored on every callback, so the response returned on success is the
                            // last one the callback received.
                            bottleData = response;
                        }
                    );

            // Wait for the call to complete
            while (completedSuccessfully == false
                &&
                completedFailed == false)
            {
                Thread.Sleep(1);
            }

            // Ensure that the query was successful
            if (completedFailed)
            {
                // INTERRUPTED and FAILURE both end here; the public methods catch this and report
                // RESULT_BOTTLE_READER_ERROR.
                throw new Exception("Failed retrieving bottle status information.");
            }

            return bottleData;
        }

        /// <summary>
        /// A null error list means no bottle is missing. The shared BottleNotPresent code marks any
        /// bottle type as missing, and each type also has its own code, with EtOH checked against
        /// CleaningBottleNotDetected and bleach against ImmobilizeBottleNotDetected. Example:
        /// errors holding only BottleNotPresent return true for all four types, while errors
        /// holding only WasteBottleNotDetected return true just for waste. Every matched code is
        /// logged as an error.
        /// </summary>
        private bool BottleNotDetected(BOTTLE_TYPE bottle, List<int> sibErrors)
        {
            var bottleMissing = false;
            //MissingBottle or MissingBottleType errors
            if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.BottleNotPresent))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.BottleNotPresent);
                bottleMissing = true;
            }
            switch (bottle)
            {
                case BOTTLE_TYPE.BOTTLE_TYPE_BUFFER:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.BufferBottleNotDetected))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.BufferBottleNotDetected);
                        bottleMissing = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_ETOH:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.CleaningBottleNotDetected))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.CleaningBottleNotDetected);
                        bottleMissing = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_WASTE:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.WasteBottleNotDetected))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.WasteBottleNotDetected);
                        bottleMissing = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_BLEACH:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.ImmobilizeBottleNotDetected))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.ImmobilizeBottleNotDetected);
                        bottleMissing = true;
                    }
                    break;
            }
            return bottleMissing;
        }

        /// <summary>
        /// Only the type's own sensor code counts, with no shared code as in BottleNotDetected, so
        /// a null list or a code for another bottle returns false.
        /// </summary>
        private bool BottleSensorFailureDetected(BOTTLE_TYPE bottle, List<int> sibErrors)
        {
            var sensorFailureDetected = false;
           
            switch (bottle)
            {
                case BOTTLE_TYPE.BOTTLE_TYPE_BUFFER:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.BufferBottleSensorFailed))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.BufferBottleSensorFailed);
                        sensorFailureDetected = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_ETOH:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.CleaningBottleSensorFailed))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.CleaningBottleSensorFailed);
                        sensorFailureDetected = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_WASTE:
                    if (sibErrors != null && sibErrors.Contains( (int)SystemInterfaceErrors.ErrorCode.WasteBottleSensorFailed))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.WasteBottleSensorFailed);
                        sensorFailureDetected = true;
                    }
                    break;
                case BOTTLE_TYPE.BOTTLE_TYPE_BLEACH:
                    if (sibErrors != null && sibErrors.Contains((int) SystemInterfaceErrors.ErrorCode.ImmobilizeBottleSensorFailed))
                    {
                        Logger.Error(SystemInterfaceErrors.ErrorCode.ImmobilizeBottleSensorFailed);
                        sensorFailureDetected = true;
                    }
                    break;
            }
            return sensorFailureDetected;
        }
	}
}
