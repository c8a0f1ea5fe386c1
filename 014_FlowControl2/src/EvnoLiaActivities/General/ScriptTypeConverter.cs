/*
 * Turns ScriptType into a dropdown limited to an empty entry followed by the script types read
 * from configuration.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace EvnoLiaActivities.General
{
    public class ScriptTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = MetaData.GetScriptTypes();
            // The empty first entry allows no type to be chosen, and the exclusive flag below
            // rejects text not in this list.
            names.Insert(0, string.Empty);
            return new TypeConverter.StandardValuesCollection(names.ToArray());
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
