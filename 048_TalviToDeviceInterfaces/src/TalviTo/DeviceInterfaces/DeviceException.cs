using System;



namespace TalviTo.DeviceInterfaces
{
    [Serializable()]
    public class DeviceException : Exception
    {
        /// <summary>
        /// Gets or sets the E-stop code associated with the Device-specicfic code transpired from the operation
        /// </summary>
        public DEVICE_RESULT ErrCode
        {
            get; set;
        }

        /// <summary>
        /// Instantiate a Device-spcific Exception using the spcific Device E-Stop code and the original generic exception thrown
        /// <param name="ErrCode"> The device-specific error code</param>
        /// <param name="Message"> The exception message</param>
        /// <param name="Inner">The cause of the exception to be thrown</param>
        /// </summary>
        public DeviceException(DEVICE_RESULT ErrCode, 
                               String Message, 
                               Exception Inner) : base(Message, Inner)
        {
            // The parameter shares the property's name, so this. is required; without it the
            // parameter would be assigned to itself and ErrCode would keep its default.
            this.ErrCode = ErrCode;
        }

        /// <summary>
        /// Instantiate a Device-spcific Exception using the spcific Device E-Stop code and the original generic exception thrown
        /// <param name="ErrCode"> The device-specific error code</param>
        /// <param name="Message"> The exception message</param>
        /// </summary>
        public DeviceException(DEVICE_RESULT ErrCode,
                               String Message) : base(Message)
        {
            // Same name shadowing as the other constructor; this one has no inner exception.
            this.ErrCode = ErrCode;
        }
    }
}
