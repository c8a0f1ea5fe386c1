using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Web.Security;
using System.IO;

namespace WebAppModern
{
    public class UrlAccessManager
    {
        private const string ConfigPath = "~/Config/UrlAccessLevels.xml";

        private static UrlAccessManager instance;
        public static UrlAccessManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UrlAccessManager();
                }
                return instance;
            }
        }


        private Dictionary<string, string> urlsToAccessLevels;



        public UrlAccessManager()
        {
            urlsToAccessLevels = GenerateUrlDictionary();
        }

        /// <summary>
        /// Returns true if the user is authorized for the specified URL.
        /// Compares specified URL against the UrlAccessLevels dictionary to 
        /// determine user access rights for that URL.
        /// </summary>
        /// <param name="url">The ~/ relative path of the url for which access rights should be 
        /// retrieved</param>
        public bool UserHasAccessToUrl(TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount user, string url)
        {
            bool foundUrl = false;
            string accessLevel = null;
            string requestPath = GetRequestPath(url);

            foreach (string key in urlsToAccessLevels.Keys.OrderByDescending(k => k.Length))
            {
                if (requestPath.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    foundUrl = true;
                    accessLevel = urlsToAccessLevels[key];
                    break;
                }
            }

            //any url not in the urls to access levels dictionary is denied
            if (!foundUrl)
            {
                return false;
            }

            if (accessLevel == null)
            {
                //null means that any user is allowed to access this url
                return true;
            }
            return AccessLevelManager.Instance.UserHasAccessLevel(user, accessLevel, null);
        }

        /// <summary>
        /// Returns the absolute path part of the specified URL, without query string or fragment.
        /// </summary>
        private static string GetRequestPath(string url)
        {
            int end = url.IndexOfAny(new[] { '?', '#' });
            string path = end >= 0 ? url.Substring(0, end) : url;

            Uri absoluteUri;
            if (path.StartsWith("~"))
            {
                path = VirtualPathUtility.ToAbsolute(path);
            }
            else if (!path.StartsWith("/") && Uri.TryCreate(path, UriKind.Absolute, out absoluteUri))
            {
                path = absoluteUri.AbsolutePath;
            }
            else if (!path.StartsWith("/"))
            {
                // relative to the page that asks, as Response.Redirect takes it
                path = VirtualPathUtility.Combine(HttpContext.Current.Request.FilePath, path);
            }
            return path;
        }

        /// <summary>
        /// Generates a dictionary of URLs (~/ format) to required AccessLevel.
        /// AccessLevels are read from "~/Config/UrlAccessLevels.xml"
        /// </summary>
        private Dictionary<string, string> GenerateUrlDictionary()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            XmlDocument xDoc = new XmlDocument();

            string configPath = HttpContext.Current.Server.MapPath(UrlAccessManager.ConfigPath);
            FileStream reader = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            xDoc.Load(reader);
            reader.Close();

            XmlNode root = xDoc.SelectSingleNode("urlAccessLevels");
            XmlNodeList urlGroups = root.SelectNodes("urlGroup");

            foreach (XmlNode urlGroup in urlGroups)
            {
                //get access level if present on urlGroup
                string accessLevel = urlGroup.Attributes["accessLevel"]?.Value ?? String.Empty;

                if (accessLevel.Length == 0)
                {
                    //if default (empty string) set to null
                    accessLevel = null;
                }

                //get urls in group
                XmlNodeList urls = urlGroup.SelectNodes("url");
                foreach (XmlNode url in urls)
                {
                    //get path of url
                    string path = url.Attributes["path"].Value;

                    //generate absolute url
                    path = VirtualPathUtility.ToAbsolute(path);

                    //add to dictionary
                    dict[path] = accessLevel;
                }
            }

            return dict;
        }
    }
}
