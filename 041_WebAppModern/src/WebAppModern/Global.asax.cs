using System;
using System.Linq;
using TalviTo.Gen3.Core;
using System.Web;
using System.Web.Optimization;
using System.Web.SessionState;
using System.Threading;

// This class represents the main application of Web App.  Events in here 
// fire off when a session starts; when an Application is started - basically the project is 
// started and loaded into memory; and when a session ends.

// This files namespace is WebAppModern which is the name of the project that
// this file exists in.
namespace WebAppModern
{
    /// <summary>
    /// This class represents the main application of Web App
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        const string redirectPage = "~/ErrorPage.aspx";

        /// <summary>
        /// Logs an exception based on services configuration.
        /// </summary>
        /// <param name="ex">The exception to log</param>
        public static void LogException(Exception ex)
        {
            try
            {
                //Create a new logger
                var logger = new Logger();
                //If the logger is configured to write log files, and loaded
                if (logger.Initialize(ServiceLocator.GetLogPath(), "WebApp"))
                {
                    //Write the exception which happened
                    logger.LogMessage(MessageType.Exception, ex.ToString(), "WebApp");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Logs a message based on the services configuration.
        /// </summary>
        /// <param name="msg">The message you want to log.</param>
        public static void LogMessage(string msg)
        {
            try
            {
                //Create a logger
                var logger = new Logger();
                //If the logger is loaded after setting the file as specified in the configuration
                if (logger.Initialize(ServiceLocator.GetLogPath(), "WebApp"))
                {
                    //Write the message to the log file.
                    logger.LogMessage(msg, true);
                }
            }
            catch (Exception ex)
            {
                //Log the exception that was thrown.
                LogException(ex);
            }
        }

        /// <summary>
        /// Redirects the user when there is an ASP.NET error.
        /// </summary>
        public static void RedirectASPError()
        {
            //Make sure all errors is not null, count is not 0, 
            //and the last error text does not say that the server cannot clear
            //headers after HTTP headers have been sent.
            if (HttpContext.Current.AllErrors != null
                 && HttpContext.Current.AllErrors.Count() > 0
                 && HttpContext.Current.AllErrors.Last().Message.IndexOf("Server cannot clear headers after HTTP headers have been sent.") == -1)
            {
                //get the last error from all errors.
                var ex = HttpContext.Current.AllErrors.Last();

                //if the exception is an http unhandled exception
                if(ex is HttpUnhandledException)
                {
                    //if the inner exception is not null
                    if(ex.InnerException != null)
                    {
                        //Set the exception to the inner exception.
                        HttpContext.Current.Items["LastError"] = ex.InnerException;
                    }
                    else
                    {
                        //Set it to the exception itself.
                        HttpContext.Current.Items["LastError"] = ex;
                    }
                }
                //the exception was not an http unhandled exception
                else
                {
                    //set it to the exception itself
                    HttpContext.Current.Items["LastError"] = ex;
                }
            }


            //make sure the last exception from all errors does not say that the server cannot clear 
            //headers after HTTP headers have been sent.
            if (HttpContext.Current.AllErrors.Last().Message.IndexOf("Server cannot clear headers after HTTP headers have been sent.") == -1)
            {
                //log the last exceptions message.
                LogMessage(HttpContext.Current.Items["LastError"].ToString());
            }

            //keep this request's error for this user's error page (no session before the request acquires its state)
            if (HttpContext.Current.Session != null)
            {
                HttpContext.Current.Session["LastError"] = HttpContext.Current.Items["LastError"];
            }

            //redirect to the defined error page.
            HttpContext.Current.Response.Redirect(redirectPage);
        }

        /// <summary>
        /// Redirects the user when there is an AJAX error.
        /// </summary>
        public static void RedirectAJAXError()
        {
            //make sure the last error in the context is not null
            if (HttpContext.Current.Server.GetLastError() != null)
            {
                //keep the last error formatted as an exception for this user's error page
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["LastError"] = HttpContext.Current.Server.GetLastError();
                }
                //log the exception to file.
                LogMessage(HttpContext.Current.Server.GetLastError().ToString());
            }
            //redirect to the error page you selected for AJAX.
            HttpContext.Current.Response.Redirect(redirectPage);
        }

        /// <summary>
        /// The servers http application start event, this
        /// when the services http server is started.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">arguments for the event</param>
        protected void Application_Start(object sender, EventArgs e)
        {
            //method name to write
            var methodName = "Application_Start";
            //message to write
            var action = "Enter";
            //log the message
            LogMessage(methodName + ": " + action);
        }

        /// <summary>
        /// The sessions beginning event, this is fired off when a new
        /// session is started in the web server.
        /// </summary>
        /// <param name="sender">web page object</param>
        /// <param name="e">event arguments</param>
        protected void Session_Start(object sender, EventArgs e)
        {
            //method name to write
            var methodName = "Session_Start";
            //action to write
            var action = "Enter";
            //write the method and action to log file
            LogMessage(methodName + ": " + action);
            //read the system settings
            ReadSystemSettings();

            //If the user management is enabled 
            //And the session timeout is set in the system config send
            if (Convert.ToBoolean(Application["UserManagementEnabled"]) && Application["SessionTimeout"] != null)
            {
                //set the session timeout.
                this.Session.Timeout = Convert.ToInt32(Application["SessionTimeout"]);
            }
        }

        /// <summary>
        /// Application error event fired when any error is in the application.
        /// </summary>
        /// <param name="sender">page sender object</param>
        /// <param name="e">event arguments.</param>
        protected void Application_Error(object sender, EventArgs e)
        {
            //redirect to the ASP error page.
            RedirectASPError();
        }

        /// <summary>
        /// The applications session end method, this will fire when the session ends.
        /// </summary>
        /// <param name="sender">web page object</param>
        /// <param name="e">event arguments</param>
        protected void Session_End(object sender, EventArgs e)
        {
            //the method name to write
            var methodName = "Session_End";
            //the action to write
            var action = "Enter";
            //write the method name and action to log
            LogMessage(methodName + ": " + action);
        }
        /// <summary>
        /// Reads the system settings from file so that it applies throughout the application.
        /// </summary>
        private void ReadSystemSettings()
        {
            //The error message is string which is returned as String.empty if no error
            string error = null;
            //Read the settings from the file for the system
            var settings = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref error);
            Application["UserManagementEnabled"] = settings.SecurityInfo.UserManagementEnabled == "true";
            Application["SessionTimeout"] = settings.SecurityInfo.SessionTimeout;
            Application["DefaultAssayType"] = settings.UploadRLFInfo.DefaultAssay;
        }
    }
}
