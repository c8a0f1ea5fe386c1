/*
 * Produces display text for a workflow argument, whether it arrives as a designer ModelItem or as
 * a runtime InArgument. The object overload sends each kind to its own overload. Each overload
 * reads the argument's expression and looks for a public ExpressionText property on it by
 * reflection, so any expression type with that property works without a direct reference. Paths
 * that find no expression end with the literal "n/a".
 */
using System.Reflection;
using System.Activities.Presentation.Model;
using System.Activities;

namespace PelriNo
{
    public class ValueConverterHelper
    {
        /// <summary>
        /// Uses reflection on the runtime type, so only public instance properties are found.
        /// Returns null both when the property is missing and when its value is null.
        /// </summary>
        static private object GetProperty(string name, object thing)
        {
            PropertyInfo info = thing.GetType().GetProperty(name);
            if (info != null)
            {
                return info.GetValue(thing, null);
            }
            else
                return null;
        }

        static public string GetExpressionText(ModelItem inArgument)
        {
            if (inArgument != null)
            {
                if (inArgument.Content != null)
                {
                    // ComputedValue is the expression object stored in the argument, such as a
                    // Visual Basic value, rather than a result of evaluating it.
                    var inArgValue = inArgument.Content.ComputedValue;
                    if (inArgValue != null)
                    {
                        var exprtxt = GetProperty("ExpressionText", inArgValue);
                        if (exprtxt != null)
                        {
                            return exprtxt as string;
                        }
                        else if (inArgValue is CodeActivity<double>)
                        {
                            return (inArgValue as CodeActivity<double>).ToString();
                        }
                        else if (inArgValue is CodeActivity<int>)
                        {
                            return (inArgValue as CodeActivity<int>).ToString();
                        }
                    }
                }
            }
            return "n/a";
        }
        static public string GetExpressionText(InArgument inArgument)
        {
            if (inArgument != null)
            {
                var inArgValue = inArgument.Expression;
                if (inArgValue != null)
                {
                    // Nullable-double Visual Basic values are read directly. Every other
                    // expression type goes through the reflection lookup below.
                    if (inArgValue is Microsoft.VisualBasic.Activities.VisualBasicValue<double?>)
                    {
                        return (inArgValue as Microsoft.VisualBasic.Activities.VisualBasicValue<double?>).ExpressionText;
                    }
                    else
                    {
                        var exprtxt = GetProperty("ExpressionText", inArgValue);
                        if (exprtxt != null)
                        {
                            return exprtxt as string;
                        }
                    }
                }
            }
            return "n/a";
        }
        /// <summary>
        /// Lets callers that hold either argument kind as an untyped object share one call. Null
        /// and any other type give "n/a".
        /// </summary>
        static public string GetExpressionText(object inArgument)
        {
            if (inArgument != null)
            {
                if(inArgument is ModelItem)
                {
                    return GetExpressionText(inArgument as ModelItem);
                }
                else if(inArgument is InArgument)
                {
                    return GetExpressionText(inArgument as InArgument);
                }
            }
            return "n/a";
        }
    }
}
