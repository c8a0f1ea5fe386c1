using System.Reflection;

namespace TalviTo.Utilities
{
    /// <summary>
    /// Formats the error messages the IO classes keep in their Error property.
    /// </summary>
    public static class NanoFormat
    {
        public static string ErrorMessage(MethodBase method, string message)
        {
            return string.Format("{0}.{1}: {2}", method.DeclaringType?.Name, method.Name, message);
        }
    }
}
