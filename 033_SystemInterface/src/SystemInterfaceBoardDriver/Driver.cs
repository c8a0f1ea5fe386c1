using System.Collections.Generic;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Application level implementation of interface.
    /// </summary>
    internal class Driver : IDriver
    {
        #region Fields

        // Is everyone going to have the same system level physical connection?
        private readonly SystemInterfaceBoardCommunication _sibCommunication;

        #endregion Fields

        #region Methods

        public Driver()
        {
            // Each Driver builds its own communication instance; nothing is shared between Driver
            // objects.
            _sibCommunication = new SystemInterfaceBoardCommunication();
        }

        public SIBResponse Send( SIBMessage message )
        {
            // This overload always logs the exchange; use the bLog overload to suppress logging.
            return _sibCommunication.Send( message, true );
        }

        public SIBResponse Send( SIBMessage message, bool bLog )
        {
            return _sibCommunication.Send( message, bLog );
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="command"></param>
        /// <param name="readResponse"></param>
        /// <param name="errors"></param>
        /// <remarks>Tasks are expected to process return errors.</remarks>
        public void Read( string command, out string[] readResponse, out List<int> errors )
        {
            // The error list from the communication layer is returned to the caller as is; tasks
            // are expected to act on it.
            errors = _sibCommunication.Read( command, out readResponse, true );
            HandleErrors( command, errors );
        }

        public void Read( string command, out string[] readResponse, out List<int> errors, bool bLog )
        {
            errors = _sibCommunication.Read( command, out readResponse, bLog );
            HandleErrors( command, errors );
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="command"></param>
        /// <param name="value"></param>
        /// <param name="errors"></param>
        /// <remarks>Tasks are expected to process return errors.</remarks>
        public void Write( string command, string value, out List<int> errors )
        {
            // Always logs; the value written is also passed along with the errors.
            errors = _sibCommunication.Write( command, value, true );
            HandleErrors( command, errors, value );
        }

        public void Write( string command, string value, out List<int> errors, bool bLog )
        {
            errors = _sibCommunication.Write( command, value, bLog );
            HandleErrors( command, errors, value );
        }

        private void HandleErrors( string command, IEnumerable<int> errors, string value = null )
        {
        }

        #endregion Methods
    }
}
