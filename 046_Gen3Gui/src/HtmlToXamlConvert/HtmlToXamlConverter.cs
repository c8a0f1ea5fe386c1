namespace HtmlToXamlConvert
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// Converts the small HTML the GUI shows (paragraphs, line breaks, bold/italic/underline, headings, lists)
    /// into XAML: a Section (or FlowDocument) whose blocks are Paragraphs and Lists.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Alternatives are tried in order: comment, tag (group 1 is a leading slash, group 2 the
        /// name, group 3 a self-closing slash), text run, and a lone "&lt;". The lone "&lt;" has no
        /// group 2, so it is written out as text.
        /// </summary>
        private static readonly Regex Token = new Regex(@"<!--.*?-->|<(/?)([A-Za-z][A-Za-z0-9]*)[^>]*?(/?)>|[^<]+|<", RegexOptions.Singleline);

        private static readonly Dictionary<string, string> InlineTags = new Dictionary<string, string>
        {
            { "b", "Bold" }, { "strong", "Bold" }, { "i", "Italic" }, { "em", "Italic" },
            { "u", "Underline" }, { "span", "Span" }, { "font", "Span" }, { "a", "Span" }
        };

        private static readonly HashSet<string> BlockTags = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6" };

        /// <summary>
        /// One open XAML element. Html is the source tag, or null when the element was opened
        /// implicitly, so no closing tag can ever match it.
        /// </summary>
        private sealed class Open
        {
            public string Html;
            public string Xaml;
        }

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            StringBuilder xaml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(new StringWriter(xaml), new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                List<Open> stack = new List<Open>();
                // The root has a null Html, so CloseTo never closes it. The check on stack.Count >
                // 1 below also keeps it open.
                Push(writer, stack, null, asFlowDocument ? "FlowDocument" : "Section");
                // keeps the spaces between runs ("Fill " + Bold "reagent")
                writer.WriteAttributeString("xml", "space", null, "preserve");
                foreach (Match m in Token.Matches(htmlString ?? string.Empty))
                {
                    string value = m.Value;
                    if (value.StartsWith("<!--"))
                    {
                        continue;
                    }
                    if (!m.Groups[2].Success)
                    {
                        // Entities are decoded before runs of whitespace collapse to one space, so
                        // "a\n\n  b" becomes "a b".
                        string text = Regex.Replace(WebUtility.HtmlDecode(value), @"\s+", " ");
                        // Whitespace-only text is dropped between blocks. Inside a Paragraph or
                        // inline element it stays as a single space.
                        if (text.Trim().Length == 0 && !IsInline(Top(stack)))
                        {
                            continue;
                        }
                        EnsureInline(writer, stack);
                        writer.WriteElementString("Run", XamlNamespace, text);
                        continue;
                    }

                    string tag = m.Groups[2].Value.ToLowerInvariant();
                    bool closing = m.Groups[1].Value == "/";
                    bool empty = m.Groups[3].Value == "/";
                    // A br tag is handled before the closing check, so "</br>" also gives a
                    // LineBreak.
                    if (tag == "br")
                    {
                        EnsureInline(writer, stack);
                        writer.WriteStartElement("LineBreak", XamlNamespace);
                        writer.WriteEndElement();
                    }
                    else if (closing)
                    {
                        CloseTo(writer, stack, tag);
                    }
                    else if (BlockTags.Contains(tag))
                    {
                        // A Paragraph cannot sit inside a Paragraph, inline or List, so those are
                        // closed first.
                        CloseToContainer(writer, stack);
                        Push(writer, stack, tag, "Paragraph");
                        // Only the h1 to h6 entries of BlockTags start with 'h'.
                        if (tag[0] == 'h')
                        {
                            writer.WriteAttributeString("FontWeight", "Bold");
                        }
                    }
                    else if (tag == "ul" || tag == "ol")
                    {
                        CloseToContainer(writer, stack);
                        Push(writer, stack, tag, "List");
                        writer.WriteAttributeString("MarkerStyle", tag == "ol" ? "Decimal" : "Disc");
                    }
                    else if (tag == "li")
                    {
                        // This pops an open ListItem, Paragraph or inline element, stopping at the
                        // nearest List or at the root.
                        while (Top(stack).Xaml != "List" && IsBlockChild(Top(stack)))
                        {
                            Pop(writer, stack);
                        }
                        if (Top(stack).Xaml != "List")
                        {
                            // An li with no ul or ol around it gets an implicit List. Its Html is
                            // null, so a later </ul> leaves it open.
                            Push(writer, stack, null, "List");
                        }
                        Push(writer, stack, tag, "ListItem");
                    }
                    else if (InlineTags.ContainsKey(tag))
                    {
                        EnsureInline(writer, stack);
                        Push(writer, stack, tag, InlineTags[tag]);
                    }
                    // A self-closing tag such as <b/> is closed at once, but only if this tag's
                    // element was the one just pushed.
                    if (empty && !closing && stack.Count > 1 && Top(stack).Html == tag)
                    {
                        Pop(writer, stack);
                    }
                }
                // Closing everything, root included, keeps the XML well-formed even for unclosed
                // HTML.
                while (stack.Count > 0)
                {
                    Pop(writer, stack);
                }
            }
            // Read after the using block, so the writer has been flushed into the builder.
            return xaml.ToString();
        }

        private static Open Top(List<Open> stack)
        {
            return stack[stack.Count - 1];
        }

        private static bool IsInline(Open open)
        {
            // Paragraph counts as inline here because it is where runs may be written directly.
            return open.Xaml == "Paragraph" || InlineTags.ContainsValue(open.Xaml);
        }

        private static bool IsBlockChild(Open open)
        {
            return open.Xaml != "Section" && open.Xaml != "FlowDocument";
        }

        private static void Push(XmlWriter writer, List<Open> stack, string html, string xaml)
        {
            writer.WriteStartElement(xaml, XamlNamespace);
            stack.Add(new Open { Html = html, Xaml = xaml });
        }

        private static void Pop(XmlWriter writer, List<Open> stack)
        {
            writer.WriteEndElement();
            stack.RemoveAt(stack.Count - 1);
        }

        // Text and inline tags need a Paragraph: open one where a block container (or a list) is on top.
        private static void EnsureInline(XmlWriter writer, List<Open> stack)
        {
            if (IsInline(Top(stack)))
            {
                return;
            }
            if (Top(stack).Xaml == "List")
            {
                // Text written directly into a List gets an implicit ListItem to hold its
                // Paragraph.
                Push(writer, stack, null, "ListItem");
            }
            Push(writer, stack, null, "Paragraph");
        }

        // A block starts in the nearest Section, FlowDocument or ListItem.
        private static void CloseToContainer(XmlWriter writer, List<Open> stack)
        {
            // This stops at a ListItem, Section or FlowDocument.
            while (IsInline(Top(stack)) || Top(stack).Xaml == "List")
            {
                Pop(writer, stack);
            }
        }

        // A closing tag closes its element and what is still open inside it; one never opened is ignored.
        private static void CloseTo(XmlWriter writer, List<Open> stack, string tag)
        {
            // This takes the innermost match. Index 0 is the root, so both -1 and 0 mean the tag
            // is ignored.
            int index = stack.FindLastIndex(o => o.Html == tag);
            if (index < 1)
            {
                return;
            }
            while (stack.Count > index)
            {
                Pop(writer, stack);
            }
        }
    }
}
