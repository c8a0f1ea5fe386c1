/*
 * Builds a path string that locates an element by walking up from it to the root, and fetches a
 * single attribute from a document by an XPath expression. Both are static extension methods and
 * share no state.
 */
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TalviTo.Utility.Extensions {
    public static class XDocumentExtensions {
        public static string GetXPath(this XElement element) {
            var path = element.Name.ToString();

            var nameAttribute = element.Attribute("name");
            if (nameAttribute != null) {
                path += "[@name='" + nameAttribute.Value + "']";
            }
            else if (element.Parent != null &&
                     element.Parent.Elements(element.Name).Count() != 1) {
                // Positional predicates are 1-based and added only when same-named siblings exist.
                // For example, the third of three same-named siblings gets "[3]".
                path += "[" + (element.ElementsBeforeSelf(element.Name).Count() + 1) + "]";
            }

            var current = element;
            while (current.Parent != null) {
                current = current.Parent;
                nameAttribute = current.Attribute("name");
                string nameAttributePredicate;
                string countPredicate;

                if (nameAttribute != null) {
                    nameAttributePredicate = "[@name='" + nameAttribute.Value + "']";
                    countPredicate = string.Empty;
                }
                else {
                    nameAttributePredicate = string.Empty;
                    if (current.Parent != null &&
                        current.Parent.Elements(current.Name).Count() != 1) {
                        countPredicate = "[" + (current.ElementsBeforeSelf(current.Name).Count() + 1) + "]";
                    }
                    else {
                        countPredicate = string.Empty;
                    }
                }
                
                // Ancestors are prepended, so the root ends up first. At most one predicate is
                // non-empty for each step.
                path = current.Name + countPredicate + nameAttributePredicate + "/" + path;
            }

            return path;
        }

        public static XAttribute XPathSelectAttribute(this XDocument document, string expression) {
            try {
                // Single throws when the expression matches no attribute or several, and also for
                // non-node results. Every such failure is caught and returns null.
                return ((IEnumerable)document.XPathEvaluate(expression)).OfType<XAttribute>().Single();
            }
            catch {
                return null;
            }
        }
    }
}
