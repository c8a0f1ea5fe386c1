using System.Linq;
using System.Xml.Linq;
using HtmlToXamlConvert;
using Xunit;

namespace Program.Tests
{
    public class Gen3GuiTests
    {
        private static readonly XNamespace P = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void HtmlTextBecomesSectionWithInlineParagraphFirst()
        {
            // HtmlTextBlock takes the inlines of the Section's first block, a Paragraph
            XElement section = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml("Fill <b>reagent</b> bottle<br/>now &amp; close</i>", false));
            Assert.Equal(P + "Section", section.Name);
            XElement paragraph = section.Elements().First();
            Assert.Equal(P + "Paragraph", paragraph.Name);
            Assert.Equal(new[] { "Run", "Bold", "Run", "LineBreak", "Run" }, paragraph.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("reagent", paragraph.Element(P + "Bold").Value);
            Assert.Equal("now & close", paragraph.Elements().Last().Value);
        }

        [Fact]
        public void BlocksAndListsNestInTheDocument()
        {
            XElement doc = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml("<h1>Title</h1>\n<p>One</p><ol><li>a<li>b</ol>tail", true));
            Assert.Equal(P + "FlowDocument", doc.Name);
            Assert.Equal(new[] { "Paragraph", "Paragraph", "List", "Paragraph" }, doc.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Bold", (string)doc.Elements().First().Attribute("FontWeight"));
            XElement list = doc.Element(P + "List");
            Assert.Equal("Decimal", (string)list.Attribute("MarkerStyle"));
            Assert.Equal(new[] { "a", "b" }, list.Elements(P + "ListItem").Select(li => li.Element(P + "Paragraph").Value));
            Assert.Equal("tail", doc.Elements().Last().Value);
        }
    }
}
