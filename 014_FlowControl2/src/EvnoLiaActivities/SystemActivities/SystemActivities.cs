/*
 * Workflow activities that drive analyzer hardware. CloseClamp, CloseDrawer, OpenClamp and
 * OpenDrawer need a SystemLibrary registered as a workflow extension, and SystemInit gets its
 * library through GetSystemLibrary. When no library is available, these activities do nothing in
 * simulation mode and throw otherwise. EmergencyAllMotorStop builds and initializes its own
 * library through SetupLib, CheckDrawerSensor queries a SensorManager directly, and
 * MicroFluidicsInit uses the MicroFluidicsLibrary singleton. A device result other than OK becomes
 * an exception, and each Execute reports errors through UnhandledError and then rethrows them.
 */
using System;
using System.Activities;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using EvnoLiaActivities.Base;
using TalviTo.MicroFluidicsLib;



namespace EvnoLiaActivities.SystemActivities
{
    #region Share SystemLibrary Extension Activities
    /// <summary>
    /// Base class that sets up system library for in-process use
    /// </summary>
    public class SystemBase : EvnoLiaNativeActivity
    {
        #region Methods
        /// <summary>
        /// Sets up the system library.
        /// </summary>
        /// <returns>SystemLibrary</returns>
        protected SystemLibrary SetupLib()
        {
            // Gives derived activities a library object that does not depend on a registered
            // workflow extension. EmergencyAllMotorStop relies on this.
            return EvnoLiaActivities.Base.CoreCalls.SetupSysLibObj();
        }
        #endregion  // Methods
    }

    /// <summary>
    /// Only reports four sensor states as status text. Their values do not change how the workflow
    /// proceeds, and the activity sends no commands.
    /// </summary>
    public class CheckDrawerSensor : SystemBase
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;

                // Determine parameters of interest.
                TalviTo.AnalyzerLib.SensorManager sm = new TalviTo.AnalyzerLib.SensorManager(
                    WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate));

                bool closed;
                // The value each sensor call returns is not checked; only the out flag is
                // reported.
                sm.IsStageDoorClosed(out closed);
                this.OutputStatus("Stage Door Closed: " + closed);

                bool inPark = false;
                sm.IsNestInParkPosition(out inPark);
                this.OutputStatus("Nest in Park Position: " + inPark);

                bool toClamp = false;
                sm.IsDrawerToClamp(out toClamp);
                this.OutputStatus("Clamp Safe to Open: " + toClamp);

                bool jammed = false;
                sm.IsCardJammed(false, out jammed);
                this.OutputStatus("Card Jammed: " + jammed);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Closes the clamp only when the reported state is StateDisengaged. If the clamp is engaged or
    /// in any other state, the activity only reports the state, so running it on a closed clamp
    /// does nothing.
    /// </summary>
    public class CloseClamp : SystemBase
    {       

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // The extension is checked for existence first. Without it, the simulate branch
                // below decides between silently skipping and failing.
                if (this._Context.GetExtension<SystemLibrary>() != null)
                {
                    SystemLibrary sysLib = EvnoLiaActivities.Base.CoreCalls.GetSysLibObj(_Context);

                    // Get the Clamp State
                    int clampState = TalviTo.AnalyzerLib.Clamp.StateUnknown;
                    // The state is read before any action, and a failed read aborts the activity
                    // before a close command is sent.
                    RESULT cmdResult = sysLib.GetClampStatus(out clampState);
                    if (cmdResult != RESULT.OK)
                    {
                        throw new Exception("Error during Get Clamp State: " + cmdResult);
                    }
                    this.OutputStatus("Clamp State: " + clampState);


                    // If the clamp is open, make the system call to close the clamp.
                    if (clampState == TalviTo.AnalyzerLib.Clamp.StateDisengaged)
                    {
                        // The result of the close is checked here; the clamp state is not read
                        // again afterwards.
                        cmdResult = sysLib.CloseClamp();
                        if (cmdResult != RESULT.OK)
                        {
                            throw new Exception("Error during Clamp Close: " + cmdResult);
                        }
                    }

                }// need system lib object
                else if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    // A real (non-simulated) run without the extension is an error, while
                    // simulation treats it as a no-op.
                    throw new Exception("No System Library Extension found");
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Closes the drawer with no prior state check. The same rule as the clamp activities applies
    /// to a missing extension.
    /// </summary>
    public class CloseDrawer : SystemBase
    {

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                if (this._Context.GetExtension<SystemLibrary>() != null)
                {
                    SystemLibrary sysLib = EvnoLiaActivities.Base.CoreCalls.GetSysLibObj(_Context);
                    string updateNest = null;
                    // The returned updateNest string is not used by this activity.
                    RESULT cmdResult = sysLib.CloseDrawer(false, out updateNest);
                    if (cmdResult != RESULT.OK)
                    {
                        throw new Exception("Error during Drawer Close: " + cmdResult);
                    }
                }
                else if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    throw new Exception("No System Library Extension found");
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Creates its own library with SetupLib instead of reading the workflow extension, so it can
    /// run even when no extension is registered.
    /// </summary>
    public class EmergencyAllMotorStop : SystemBase
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // Setup a localized system library object.
                SystemLibrary sysLib = SetupLib();

                // Initialize System
                RESULT result = sysLib.Init();
                // EmergencyStop is only sent after Init succeeds. If Init fails, the activity
                // throws without issuing the stop.
                if (result != RESULT.OK)
                {
                    throw new Exception("Unable to initialize System Lib: " + result);
                }

                // Perform Emergency Stop
                result = sysLib.EmergencyStop();
                if (result != RESULT.OK)
                {
                    throw new Exception("Unable to stop motors: " + result);
                }

                
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Derives directly from EvnoLiaNativeActivity rather than SystemBase, because it uses the
    /// MicroFluidicsLibrary singleton and no SystemLibrary.
    /// </summary>
    public class MicroFluidicsInit : EvnoLiaNativeActivity
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                // Initialize MicroFluidics System
                RESULT result = MicroFluidicsLibrary.Instance.Init();
                // Any result other than OK fails the activity. There is no simulation branch here.
                if (result != RESULT.OK)
                {
                    throw new Exception("Unable to initialize MicroFluidics system: " + result);
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Mirrors CloseClamp: it reads the clamp state and calls OpenClampWithMove only when the state
    /// is StateEngaged. Any other state leaves the clamp untouched.
    /// </summary>
    public class OpenClamp : SystemBase
    {

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                if (this._Context.GetExtension<SystemLibrary>() != null)
                {
                    SystemLibrary sysLib = EvnoLiaActivities.Base.CoreCalls.GetSysLibObj(_Context);

                    // Get the Clamp State
                    int clampState = TalviTo.AnalyzerLib.Clamp.StateUnknown;
                    RESULT cmdResult = sysLib.GetClampStatus(out clampState);
                    if (cmdResult != RESULT.OK)
                    {
                        throw new Exception("Error during Get Clamp State: " + cmdResult);
                    }
                    this.OutputStatus("Clamp State: " + clampState);


                    // If the clamp is closed, make the system call to open the clamp.
                    if (clampState == TalviTo.AnalyzerLib.Clamp.StateEngaged)
                    {
                        // Only this result is checked. The clamp state is not read again after the
                        // open.
                        cmdResult = sysLib.OpenClampWithMove();
                        if (cmdResult != RESULT.OK)
                        {
                            throw new Exception("Error during Clamp Open: " + cmdResult);
                        }
                    }
                }
                else if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    throw new Exception("No System Library Extension found");
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
    

    /// <summary>
    /// Opens the drawer with no prior state check, and uses the same missing-extension rule as
    /// CloseDrawer.
    /// </summary>
    public class OpenDrawer : SystemBase
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());

                if (this._Context.GetExtension<SystemLibrary>() != null)
                {
                    SystemLibrary sysLib = EvnoLiaActivities.Base.CoreCalls.GetSysLibObj(_Context);

                    RESULT cmdResult = sysLib.OpenDrawer();
                    if (cmdResult != RESULT.OK)
                    {
                        throw new Exception("Error during Drawer Open: " + cmdResult);
                    }
                }
                else if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    throw new Exception("No System Library Extension found");
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }


    /// <summary>
    /// Brings the analyzer up only when ReadyForUse does not return OK; a ready system is left
    /// untouched. The steps run in a fixed order: library init, power, each Copley controller,
    /// camera reset and an optional Start. The first failure throws, and steps already done stay in
    /// effect.
    /// </summary>
    public class SystemInit : SystemBase
    {
        #region Overrides
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatusNow(this.ActivityInfo());

                // A null library follows the same rule as the extension checks in the other
                // activities: skip in simulation, throw otherwise.
                SystemLibrary sysLib = GetSystemLibrary();
                if (sysLib != null)
                {

                    // Readiness is the only gate. If ReadyForUse returns OK, none of the
                    // initialization below runs, including the optional Start.
                    if (sysLib.ReadyForUse() != RESULT.OK)
                    {
                        this.OutputStatusNow("System NOT READY FOR USE");

                        // Initialize System Lib
                        RESULT result = sysLib.Init();
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to initialize System Lib: " + result);
                        }

                        // Turn XY Motor Power On
                        result = sysLib.EnablePower(true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable power: " + result);
                        }

                        // Turn On Pump 1
                        result = sysLib.EnableCopleyController(CopleyDevice.BufferPump, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable buffer pump: " + result);
                        }

                        // Turn on Pump 2
                        result = sysLib.EnableCopleyController(CopleyDevice.Immobilize, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable immobilization pump: " + result);
                        }

                        // Turn On Magnet 1
                        result = sysLib.EnableCopleyController(CopleyDevice.Magnet1, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Magnet 1 motor: " + result);
                        }

                        // Turn ON Magnet 2
                        result = sysLib.EnableCopleyController(CopleyDevice.Magnet2, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Magnet 2 motor: " + result);
                        }

                        // Turn On Dichroic
                        result = sysLib.EnableCopleyController(CopleyDevice.Dichroic, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Dichroic motor: " + result);
                        }

                        // Turn on Filter Wheel
                        result = sysLib.EnableCopleyController(CopleyDevice.FilterWheel, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Filter Wheel motor: " + result);
                        }

                        // Turn ON Stage X
                        result = sysLib.EnableCopleyController(CopleyDevice.StageX, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Stage X: " + result);
                        }
                        // Stage Y is enabled right after Stage X, and each axis reports its own
                        // failure message.
                        result = sysLib.EnableCopleyController(CopleyDevice.StageY, true);
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Stage Y: " + result);
                        }

                        // Reset Camera
                        result = sysLib.ResetCamera();
                        if (result != RESULT.OK)
                        {
                            throw new Exception("Unable to reset camera: " + result);
                        }

                        
                        // Start runs only when RunStartOnSystemInit is enabled and the system was
                        // not ready. Per the status text, Start homes the axes after every
                        // controller is enabled.
                        if (WorkflowConfiguration.Read(GeneralSectionBoolean.RunStartOnSystemInit))
                        {
                            this.OutputStatusNow("System set to start on init performing HOMING");

                            // Call the start command to HOME Analyzer Axes
                            result = sysLib.Start();
                            if (result != RESULT.OK)
                            {
                                throw new Exception("Unable to Start system: " + result);
                            }
                        }
                    }
                    
                }
                else if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    throw new Exception("No System Library Extension found");
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
        #endregion  // Overrides
    }
    #endregion  // Share SystemLibrary Extension Activities
}
