#region Using statements

#endregion

using SystemInterfaceBoardDriver.Concurrency;
namespace SystemInterfaceBoardDriver.Response
{
    public class SystemInterfaceBoardDriverInfoResponse : AsyncResponse
    {
        #region Properties

        /// <summary>
        /// Getter/Setter for the version of the module info -- version of the module driver
        /// </summary>
        public string Version { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// When Version is null this prints "Info=" with an empty value, because string.Format
        /// renders null as empty.
        /// </summary>
        public override string GetDataOverview()
        {
            return string.Format("Info={0}", Version);
        }

        #endregion
    }
}
