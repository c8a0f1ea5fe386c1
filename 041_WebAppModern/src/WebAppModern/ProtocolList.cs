using System.Collections.Generic;
using System.Linq;
using System.Web;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;
using ScriptType = TalviTo.Gen3.Services.SampleTrackingMgr.ScriptType;

namespace WebAppModern
{
    /// <summary>
    /// This class contains the logic to manage the collection of Script Groups available for the Instrument Service.
    /// </summary>
    public class ProtocolList
    {
        /// <summary>
        /// Singleton access to the Currently selected protocol.
        /// Use this when a new protocol is chosen.
        /// </summary>
        public static ScriptGroup SelectedProtocol
        {
            // The first read in a session stores the first PostHyb script group. First() throws
            // when the database returns none, so a system with no post-hyb groups fails here.
            get
            {
                // If not already set
                if (HttpContext.Current.Session["SelectedProtocol"] == null)
                {
                    // Get the first available
                    HttpContext.Current.Session["SelectedProtocol"] = LoadAllStatic().First();
                }
                // The as cast gives null, not an exception, if something other than a ScriptGroup
                // sits under the key.
                return HttpContext.Current.Session["SelectedProtocol"] as ScriptGroup;
            }
            set
            {
                // Save the run.
                HttpContext.Current.Session["SelectedProtocol"] = value;
            }
        }

        /// <summary>
        /// Loads all of the script groups available to the instrument service.
        /// </summary>
        /// <returns>A list of Script Groups</returns>
        public List<ScriptGroup> LoadAll()
        {
            // Return based on static function.
            return LoadAllStatic();
        }
        
        /// <summary>
        /// Loads all of the ScriptGroups available to the instrument service.
        /// </summary>
        /// <returns>A list of Script Groups</returns>
        public static List<ScriptGroup> LoadAllStatic()
        {
            // Nothing is cached: each call queries the database again, so LoadByName, LoadByID and
            // the SelectedProtocol default each cost a full load.
            List<ScriptGroup> returnValue = null;

            // Load everything and stick it in the list.
            returnValue = ServiceLocator.Instance.Database.GetScriptGroupsByScriptType(ScriptType.PostHyb).ToList();

            // Return
            return returnValue;
        }

        /// <summary>
        /// Loads a specific script group by name.
        /// </summary>
        /// <param name="Name">The name to find in the list of script groups.</param>
        /// <returns>The appropriate script group if found, otherwise null.</returns>
        public static ScriptGroup LoadByName(string Name)
        {
            // The name match is exact and case-sensitive. With duplicate names, the first group in
            // the returned order wins.
            return LoadAllStatic().FirstOrDefault(inner => inner.Name == Name);
        }

        /// <summary>
        /// Loads a specific Script Group by the ID.
        /// </summary>
        /// <param name="ID">The ID of the script group.</param>
        /// <returns>The appropriate script group if found, otherwise null.</returns>
        public static ScriptGroup LoadByID(int ID)
        {
            return LoadAllStatic().FirstOrDefault(inner => inner.ID == ID);
        }
    }
}
