using System;
using System.Reflection;

namespace TalviTo.Utilities
{
	/// <summary>
	/// Formats the error text the IO and algorithm classes keep in their Error property:
	/// "Class.Method: message".
	/// </summary>
	public static class NanoFormat
	{
		/// <summary>
		/// A null method returns the message unchanged. For example, method Open of NanoSSVReader
		/// with message "no file" gives "NanoSSVReader.Open: no file".
		/// </summary>
		public static string ErrorMessage(MethodBase method, string message)
		{
			if (method == null)
				return message;
			string type = method.DeclaringType != null ? method.DeclaringType.Name + "." : string.Empty;
			return string.Format("{0}{1}: {2}", type, method.Name, message);
		}
	}
}
