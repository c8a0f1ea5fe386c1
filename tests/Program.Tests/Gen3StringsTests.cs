using System;
using System.IO;
using System.Resources;
using TalviTo.Gen3.Core;
using Xunit;

namespace Program.Tests
{
    public class Gen3StringsTests
    {
        [Fact]
        public void WorkflowTextFillsPlaceholdersInOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gen3str_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string folder = Path.Combine(dir, "Resources");
                Directory.CreateDirectory(Path.Combine(folder, "Gen3Strings"));
                // Gen3Strings opens "<folder>\Gen3Strings\Gen3MessageText.resources"
                using (var w = new ResourceWriter(folder + @"\Gen3Strings\Gen3MessageText.resources"))
                {
                    w.AddResource("RunReview_Title", "Run <> on card \"<>\"");
                    w.AddResource("Note", "plain");
                }
                using (var strings = new Gen3Strings(folder))
                {
                    Assert.Equal("Run R1 on card 'C7'",
                        strings.GetWorkflowText(WorkflowType.Gen3Message, ScreenType.RunReview, TextType.Title, new[] { "R1", "C7" }));
                    Assert.Equal("", strings.GetWorkflowText(WorkflowType.Gen3Message, ScreenType.MainMenu, TextType.Title));
                    Assert.Equal("plain", strings.GetText(WorkflowType.Gen3Message, "Note"));
                    // a text set whose file is missing gives no text
                    Assert.Null(strings.GetText(WorkflowType.Gen3Main, "Note"));
                }
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
