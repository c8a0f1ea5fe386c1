using System;
using System.DirectoryServices;
using System.Reflection;
namespace TalviTo.Net
{
    /// <summary>
    /// Manager class for handling Windows users/accounts on local and remote machines.
    /// </summary>
    public class NanoAccountMgr : IDisposable
    {
        private bool disposed = false;
        
        //private members
        private string m_Error;

        public NanoAccountMgr()
        {
            m_Error = "";
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Close();
        }

        //--------------------------------------------------------------
        //Public properties
        public string Error
        {
            get
            {                
                return m_Error;
            }
        }
        //--------------------------------------------------------------

        /// <summary>
        /// Set new password for an account.
        /// </summary>
        /// <param name="sServer">Domain or machine name.</param>
        /// <param name="sUser">Account to be changed.</param>
        /// <param name="sPwd">New password.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool SetPassword(string sServer, string sUser, string sPwd)
        {
            try
            {
                if (string.IsNullOrEmpty(sServer))
                {
                    m_Error = "Domain or machine name cannot be empty";
                    return false;
                }
                if (string.IsNullOrEmpty(sUser))
                {
                    m_Error = "Username cannot be empty";
                    return false;
                }
                if (string.IsNullOrEmpty(sPwd))
                {
                    m_Error = "Password cannot be empty";
                    return false;
                }                

                string sEntry = string.Format("WinNT://{0}/{1}", sServer, sUser);
                using (DirectoryEntry usrEntry = new DirectoryEntry(sEntry))
                {
                    usrEntry.Invoke("SetPassword", new object[] { sPwd });
                    usrEntry.CommitChanges();
                    usrEntry.Close();
                }
                return true;
            }
            catch (TargetInvocationException tie)
            {
                m_Error = tie.InnerException.Message;
                if (m_Error.IndexOf("HRESULT") != -1)
                {
                    int nIndex = m_Error.Length;
                    if((nIndex = m_Error.IndexOf("("))!= -1)
                    {
                        m_Error = m_Error.Substring(0, nIndex - 1);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }                     
        }
    }
}
