using System.Collections.Generic;

namespace Gen3ScriptPackage
{
    /// <summary>
    /// List of script parameters.
    /// </summary>
    public class ScriptParameters : List<ScriptParameter>
    {
        #region Constructors

        /// <summary>
        /// The internal constructor means only this assembly creates lists, as GetParameters does.
        /// </summary>
        internal ScriptParameters() : base()
        { }

        #endregion
    }
}
