using System;
using System.Linq;
using Gen3Gui;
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

        [Fact]
        public void RunListDateFilterTakesTheChoiceTextAndGivesWholeDays()
        {
            // runselectwindow passes the combo box text; RunSelectViewModel filters the runs by the range
            DateType dt = DateTimeExtensions.GetDateType("Last Week");
            Assert.Equal(DateType.LastWeek, dt);
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            DateTimeExtensions.FilterByDateType(ref from, ref to, dt);
            Assert.Equal(DayOfWeek.Monday, from.DayOfWeek);
            Assert.Equal(TimeSpan.Zero, from.TimeOfDay);
            Assert.Equal(from.AddDays(7).AddSeconds(-1), to);
            Assert.Equal(DateTime.Now.StartOfWeek(DayOfWeek.Monday).AddDays(-7), from);

            // "All" leaves the range as it was
            DateTimeExtensions.FilterByDateType(ref from, ref to, DateTimeExtensions.GetDateType("All"));
            Assert.Equal(from.AddDays(7).AddSeconds(-1), to);
        }
    }
}
