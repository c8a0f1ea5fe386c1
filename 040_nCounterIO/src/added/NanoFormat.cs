using System;
using System.Reflection;

namespace TalviTo.Utilities
{
    public static class NanoFormat
    {
        // "Class.Method - message", the form the IO files keep in their m_Error.
        public static string ErrorMessage(MethodBase method, string message)
        {
            if (method == null) return message;
            string type = method.ReflectedType != null ? method.ReflectedType.Name : null;
            string name = type != null ? string.Format("{0}.{1}", type, method.Name) : method.Name;
            return string.Format("{0} - {1}", name, message);
        }
    }
}
