/*
 * Event arguments that carry a pass or fail result and a reason. The one-argument constructor sets
 * Reason to empty, not null. Subclasses can change both values through their protected setters.
 */
namespace Gen3Gui
{
    using System;

    public class FailableEventArgs : System.EventArgs
    {
        #region Properties

        public bool Pass { get; protected set; }

        public string Reason { get; protected set; }

        #endregion Properties

        #region Constructors

        public FailableEventArgs(bool bPass)
        {
            this.Pass = bPass;
            this.Reason = String.Empty;
        }

        public FailableEventArgs(bool bPass, string sReason)
        {
            this.Pass = bPass;
            this.Reason = sReason;
        }

        #endregion Constructors
    } // End FailableEventArgs Class
} // End Gen3Gui Namespace
