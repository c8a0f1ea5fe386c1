using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace TalviTo.Gen3.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Extension method for finding the full XPath for an Xml Element.
        /// </summary>
        /// <param name="element">Element to find the XPath of.</param>
        /// <returns>System.String XPath to the Element.</returns>
        public static string GetXPath(this XElement element)
        {
            var result = element.Name.ToString();

            XAttribute nameAttribute = element.Attribute("name");
            if (nameAttribute != null)
            {
                result = result + "[@name='" + nameAttribute.Value + "']";
            }
            else if (element.Parent != null)
            {
                // A position is added only when same-named siblings exist, and it is 1-based as
                // XPath expects, e.g. the third of three item elements becomes item[3].
                if (element.Parent.Elements(element.Name).Count() != 1)
                    result = result + "[" + (element.ElementsBeforeSelf(element.Name).Count() + 1) + "]";
            }

            // Walk up to the root, prepending each ancestor; the root never gets a position
            // because it has no parent.
            XElement ancestor = element;
            while (ancestor.Parent != null)
            {
                ancestor = ancestor.Parent;
                nameAttribute = ancestor.Attribute("name");
                string prefix;
                string postfix;
                if (nameAttribute != null)
                {
                    prefix = "[@name='" + nameAttribute.Value + "']";
                    postfix = string.Empty;
                }
                else
                {
                    prefix = string.Empty;
                    if (ancestor.Parent != null && ancestor.Parent.Elements(ancestor.Name).Count() != 1)
                    {
                        postfix = "[" + (ancestor.ElementsBeforeSelf(ancestor.Name).Count() + 1) + "]";
                    }
                    else
                    {
                        postfix = string.Empty;
                    }
                }
                // A named ancestor gets only its name predicate and an unnamed one only its
                // position, so one of postfix and prefix is always empty.
                result = ancestor.Name.ToString() +
                    postfix +
                    prefix +
                    "/" +
                    result;
            }

            // Finished
            return result;
        }

        /// <summary>
        /// Evaluates an XPath expression.
        /// </summary>
        /// <param name="document">The XML document to select the attribute from.</param>
        /// <param name="expression">The XPath expression to evaluate.</param>
        /// <returns>The selected attribute</returns>
        public static XAttribute XPathSelectAttribute(this XDocument document, string expression)
        {
            try
            {
                // A number, string or boolean result fails this cast and also ends up as null.
                var attributesOfType = ((IEnumerable<object>)document.XPathEvaluate(expression)) // declare enumerable based on XPath
                                       .OfType<XAttribute>();    // select attributes only
                // Zero or several matching attributes make Single throw, which the catch turns
                // into null.
                return attributesOfType.Single<XAttribute>();
            }
            catch   // XPath will return null if cannot find selected type
            {
                return null;
            }
        }
    }
}
