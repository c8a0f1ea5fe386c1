/*
 * Sorted dictionary of ConfigPropertyInfo keyed by string, with helpers splitting its values into
 * those flagged IsValue and the rest.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion


namespace TalviTo.IO
{
	public class ConfigProperties : SortedDictionary<string, ConfigPropertyInfo>
	{
		public List<ConfigPropertyInfo> ValueProperties()
		{
			return Values.Where(pi => pi.IsValue).ToList();
		}
		public List<ConfigPropertyInfo> ObjectProperties()
		{
			return Values.Where(pi => !pi.IsValue).ToList();
		}
	}
}
