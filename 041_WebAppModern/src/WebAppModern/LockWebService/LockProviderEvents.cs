namespace WebAppModern.LockWebService {
    
    // The handlers and results of the LockProvider proxy's asynchronous calls (the part of the generated
    // web reference that LockProvider.cs names and does not hold).
    
    public delegate void GetServiceDescriptionCompletedEventHandler(object sender, GetServiceDescriptionCompletedEventArgs e);
    
    public delegate void GetLockCompletedEventHandler(object sender, GetLockCompletedEventArgs e);
    
    public delegate void ReleaseLockCompletedEventHandler(object sender, ReleaseLockCompletedEventArgs e);
    
    public delegate void GetLockStatusCompletedEventHandler(object sender, GetLockStatusCompletedEventArgs e);
    
    public partial class GetLockCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLockCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public WhoObject whoHasLock {
            get {
                this.RaiseExceptionIfNecessary();
                return ((WhoObject)(this.results[1]));
            }
        }
        
        public string error {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
    }
    
    public partial class ReleaseLockCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ReleaseLockCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public string error {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
    
    public partial class GetLockStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLockStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public WhoObject whoHasLock {
            get {
                this.RaiseExceptionIfNecessary();
                return ((WhoObject)(this.results[1]));
            }
        }
        
        public System.DateTime whenLocked {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[2]));
            }
        }
        
        public System.DateTime whenExpires {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[3]));
            }
        }
        
        public string error {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[4]));
            }
        }
    }
}
