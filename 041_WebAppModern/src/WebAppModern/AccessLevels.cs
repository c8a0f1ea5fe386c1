using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Assay = TalviTo.Gen3.Database.Assay;
using System.Xml;
using System.Web;

namespace WebAppModern
{

    /// <summary>
    /// Implements a singleton for access level handling. Handles xml based access level configuration
    /// for fine grain configurable authentication
    /// </summary>
    /// <remarks>Indavidual controls support custom settings. This will encapsulate the xml based
    /// file to simplify how core aspx pages verify control authorization. By convention, page settings
    /// are verified by marking a control as visible or enabled.</remarks>
    public class AccessLevelManager
    {

        /// <summary>
        /// The instance is created on first use and needs HttpContext.Current, so first use must
        /// happen inside a request. The file is read once, and later edits to it are not seen by
        /// this instance.
        /// </summary>
        public static AccessLevelManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new AccessLevelManager();
                return instance;
            }
        }
        private const string ConfigPath = "~/Config/AccessLevels.xml";
        private static AccessLevelManager instance = null;
        private System.Xml.XmlDocument xmlDocument;

        /// <summary>
        /// Loads the access level configuration file.
        /// </summary>
        public AccessLevelManager()
        {
            this.xmlDocument = new XmlDocument();
            // No DTDs or external entities are resolved while loading.
            this.xmlDocument.XmlResolver = null;
            string path = HttpContext.Current.Server.MapPath(ConfigPath);
            FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            xmlDocument.Load(file);
            file.Close();
        }

        /// <summary>
        /// Check the access level doc to see if the user passed in has the specific access level.
        /// </summary>
        /// <param name="accessLevel">Name of the accessLevel we need to check against.</param>
        /// <param name="user">The user object that we are checking.</param>
        /// <param name="assay">If the xml contains an area based on assay, this specifies the exact assay we are considering.</param>
        /// <returns>True if the user has the corresponding accessLevel</returns>
        public bool UserHasAccessLevel(UserAccount user, string accessLevel, Assay assay)
        {
            if (user == null)
            {
                return false;
            }

            // pull the accessLevel element that is specified by name
            XmlNode accessLevelElement = null;
            foreach (XmlNode node in xmlDocument.SelectNodes("accessLevels/accessLevel"))
            {
                XmlAttribute nameAttribute = node.Attributes != null ? node.Attributes["name"] : null;
                // Names are matched case-sensitively, and the first access level with the name
                // wins. An unknown name gives false.
                if (nameAttribute != null && string.Equals(nameAttribute.Value, accessLevel))
                {
                    accessLevelElement = node;
                    break;
                }
            }
            if (accessLevelElement == null)
            {
                return false;
            } 

            // determine if this access level is dependent on role or privileges 
            string basedOn = accessLevelElement.Attributes["basedOn"].Value;

            // handle role based logic
            if (string.Equals(basedOn, "role"))
            {
                // get the user's role string
                string roleString = user.RoleInfo.Name;

                // get supporting roles for this accessLevel
                XmlNodeList rolesSpecified = accessLevelElement.SelectNodes("role");

                // iterate through the roles...
                for (int i = 0; i < rolesSpecified.Count; ++i)
                {
                    XmlNode roleElement = rolesSpecified[i];
                    // Role names are compared case-sensitively, ordinal.
                    string stringRoleSpecified = roleElement.Attributes["name"].Value;

                    // handle a name match
                    if (string.Equals(roleString, stringRoleSpecified))
                    {
                        // this is successful
                        return true;
                    }
                }

                // no matching role found
                return false;
            }

            // handle privilege based logic
            else if (string.Equals(basedOn, "privilege"))
            {
                // determine required logic mode
                bool requireAll = false;
                XmlAttribute requireAllAttribute = accessLevelElement.Attributes["requireAll"];
                if (requireAllAttribute != null)
                {
                    try
                    {
                        // bool.Parse accepts only "true" or "false", ignoring case. Any other
                        // value, or no attribute, means that any one listed privilege is enough.
                        requireAll = bool.Parse(requireAllAttribute.Value);
                    }
                    catch
                    {
                        // invalid input, leave as default false
                        requireAll = false;
                    }
                }

                // get the user's privilege strings that pertain to the passed in assay
                Privilege[] userPrivileges = user.Privileges;
                // A null assay counts the user's privileges of every assay. Otherwise only
                // privileges with that AssayID count.
                List<string> stringPrivileges = (from priv in userPrivileges
                                                 where (assay == null || priv.AssayID == assay.ID)
                                                 select priv.Name).ToList();

                // get supporting privileges for this accessLevel
                XmlNodeList privilegesSpecified = accessLevelElement.SelectNodes("privilege");

                // iterate through the privileges...
                for (int i = 0; i < privilegesSpecified.Count; ++i)
                {
                    XmlNode privilegeElement = privilegesSpecified[i];
                    string stringPrivilegeSpecified = privilegeElement.Attributes["name"].Value;

                    // handle a name match
                    if (stringPrivileges.Contains(stringPrivilegeSpecified))
                    {
                        // Example: listed A and B, user holds A. Any-one mode gives true and
                        // require-all gives false. With no privilege elements, the result equals
                        // requireAll.
                        if (!requireAll)
                        {
                            // early out, this is successful
                            return true;
                        }
                    }
                    else
                    {
                        if (requireAll)
                        {
                            // early out, we need all, we can't match one of it is absent
                            return false;
                        }
                    }
                }

                // if the requireAll attribute is true then we made it here and matched all
                // by default, if no privileges matched we fall out of the loop with requireAll = false
                // and return false
                return requireAll;
            }

            // does not expect to get here
            // returns false for safety, assumes no match on an invalid / unsupporeted document
            return false;


        }

    }
}
