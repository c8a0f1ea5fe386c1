using TalviTo.IO;


namespace EvnoLiaActivities
{
    #region CoreWorkflow boolean section values 
    /// <summary>
    /// Enumerated type.
    /// </summary>
    public enum GeneralSectionBoolean {
        /// <summary>
        /// Enable/disable Workflow status logging
        /// </summary>
        StatusLog,

        /// <summary>
        /// Enable/disable Workflow log file. NOTE: StatusLog must also be enabled.
        /// </summary>
        LogToFile,

        /// <summary>
        /// Writes the Workflow log to file on workflow failure (when LogToFile is already disabled).
        /// </summary>
        DumpLogOnError,


        // Simulation flags
        Simulate,
        /// <summary>
        /// Of these flags, the device activities here pass only Simulate to their factories.
        /// </summary>
        SimulateImaging,
        SimulateSystem,
        /// <summary>
        /// Provides backdoor into custom system simulation failure workflows
        /// </summary>
        SimulateFailTest,
        SimulateDelay,


        RunStartOnSystemInit,

        ValveMonitor

    };// enum
    #endregion  // CoreWorkflow boolean section values 
}//namespace
