/*
 * Wraps the ScriptFile constructor so a script file can be built from a XAML stream.
 */
using System.IO;

namespace Gen3ScriptPackage.Factories
{
    public static class ScriptFileFactory
    {
        public static ScriptFile CreateFromXamlStream(Stream XamlStream)
        {
            return new ScriptFile(XamlStream);
        }
    }
}
