// Stand-in for System.Web.Optimization: Bundle, ScriptBundle, BundleCollection (the members BundleConfig calls).
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> files = new List<string>();

        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; private set; }

        public virtual Bundle Include(params string[] virtualPaths)
        {
            files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
    }
}
