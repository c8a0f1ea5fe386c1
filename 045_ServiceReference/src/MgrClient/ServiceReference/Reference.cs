namespace MgrClient.ServiceReference
{

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateManagerClient : System.ServiceModel.ClientBase<MgrClient.ServiceReference.IUpdateManager>, MgrClient.ServiceReference.IUpdateManager
    {

        public UpdateManagerClient()
        {
        }

        public UpdateManagerClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public UpdateManagerClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateManagerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateManagerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public string GetUpdateList(string machineId, string currentVersion)
        {
            return base.Channel.GetUpdateList(machineId, currentVersion);
        }

        public System.Threading.Tasks.Task<string> GetUpdateListAsync(string machineId, string currentVersion)
        {
            return base.Channel.GetUpdateListAsync(machineId, currentVersion);
        }

        public string GetUpdateListLocation(string machineId, string machineName, string currentVersion)
        {
            return base.Channel.GetUpdateListLocation(machineId, machineName, currentVersion);
        }

        public System.Threading.Tasks.Task<string> GetUpdateListLocationAsync(string machineId, string machineName, string currentVersion)
        {
            return base.Channel.GetUpdateListLocationAsync(machineId, machineName, currentVersion);
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IUpdateManager")]
    public interface IUpdateManager
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateManager/GetUpdateList", ReplyAction="http://tempuri.org/IUpdateManager/GetUpdateListResponse")]
        string GetUpdateList(string machineId, string currentVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateManager/GetUpdateList", ReplyAction="http://tempuri.org/IUpdateManager/GetUpdateListResponse")]
        System.Threading.Tasks.Task<string> GetUpdateListAsync(string machineId, string currentVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateManager/GetUpdateListLocation", ReplyAction="http://tempuri.org/IUpdateManager/GetUpdateListLocationResponse")]
        string GetUpdateListLocation(string machineId, string machineName, string currentVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateManager/GetUpdateListLocation", ReplyAction="http://tempuri.org/IUpdateManager/GetUpdateListLocationResponse")]
        System.Threading.Tasks.Task<string> GetUpdateListLocationAsync(string machineId, string machineName, string currentVersion);
    }
}
