using System.Collections.Generic;
using nCounterHW.Shared.Types;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Represents a message that can be sent to the SIB controller
    /// </summary>
    public class SIBMessage
    {
        public SIBCommandType CommandType { get; set; }
        public string[] Parameters { get; set; }

        public SIBMessage()
        { }

        public SIBMessage(SIBCommandType cmdType)
        {
            CommandType = cmdType;
        }

        /// <summary>
        /// A message whose Parameters is null or empty counts as a read; any parameter makes it a
        /// write. Throws if message itself is null.
        /// </summary>
        public static bool IsReadCommand(SIBMessage message)
        {
            return ((message.Parameters == null) || (message.Parameters.Length == 0));
        }
    }
    /// <summary>
    /// Represents a command for the LC controller
    /// </summary>
    public class SIBCommand : SIBMessage
    {
        public SIBCommand(SIBCommandType cmdType)
            : base(cmdType) 
        {
            // Defaults are one response parameter expected, no echo check, and
            // SYSTEMINTERFACE_INVALID_TIMEOUT as the result on failure unless overridden.
            ExpectedResponseParameterCount = 1;
            VerifyEchoedParamters = false;
            TaskName = "UnamedSIBTask";
            DefaultFailureRESULT = RESULT.SYSTEMINTERFACE_INVALID_TIMEOUT;
        }
        /// <summary>
        /// Gets or sets the expected response parameter count. RvC returns parameters if 1 parameter is expected; 0 parameters are expected for no return value
        /// </summary>
        /// <value>
        /// The expected response parameter count.
        /// </value>
        public int ExpectedResponseParameterCount { get; set; }
        /// <summary>
        /// Indicates whether the sent parameters should be checked against the echoed parameters.
        /// Used by some commands (namely SEQUENCE) that will transform the parameter string.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [verify echoed paramters]; otherwise, <c>false</c>.
        /// </value>
        public bool VerifyEchoedParamters { get; set; }
        /// <summary>
        /// Gets the name of the task, used for debugging purposes.
        /// </summary>
        /// <value>
        /// The name of the task.
        /// </value>
        public string TaskName { get; set; }
        /// <summary>
        /// Gets or sets the default failure result. Used to override the default SYSTEMINTERFACE_INVALID_TIMEOUT.
        /// </summary>
        /// <value>
        /// The default failure result.
        /// </value>
        public RESULT DefaultFailureRESULT { get; set; }
    }
    /// <summary>
    /// Represents a response from the LC controller
    /// </summary>
    public class SIBResponse : SIBMessage
    {
        public SIBResponse()
        { }

        public SIBResponse(SIBCommandType cmdType)
            : base(cmdType) { }

        public List<int> Errors { get; set; }

        /// <summary>
        /// Determines whether an array of strings is equal to the parameters in this response
        /// </summary>
        /// <param name="sourceParameters">Parameters to compare to</param>
        /// <returns></returns>
        public bool AreParametersEqualTo(string[] sourceParameters)
        {
            string[] targetParameters = Parameters;

            // Null and empty arrays both count as length zero, so a null Parameters equals an
            // empty source array.
            int sourceLength = (sourceParameters == null) ? 0 : sourceParameters.Length;
            int targetLength = (targetParameters == null) ? 0 : targetParameters.Length;

            if (sourceLength != targetLength)
            { return false; }

            // Check each parameter, returning false if any of them differ
            for (int index = 0; index < sourceLength; index++)
            {
                // String != is an ordinal, case-sensitive comparison, and a null entry equals only
                // another null entry.
                if (targetParameters[index] != sourceParameters[index])
                { return false; }
            }

            return true;
        }
    }
}
