using System;
using System.IO;
using System.Resources;
using UpdaterGui;
using Xunit;

namespace Program.Tests
{
    public class UpdaterGuiTests
    {
        [Fact]
        public void ScreenTextsComeFromTheUpdaterResourceFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "updgui_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // StringManager opens "<folder>\UpdaterStrings\Updater...Text.resources"
                string folder = Path.Combine(dir, "Resources");
                using (var w = new ResourceWriter(folder + @"\UpdaterStrings\UpdaterMainText.resources"))
                {
                    w.AddResource("MainMenu_Title", "Software \"Update\"");
                    w.AddResource("MainMenu_Check", "Check");
                }
                using (var w = new ResourceWriter(folder + @"\UpdaterStrings\UpdaterMessageText.resources"))
                    w.AddResource("UpdatesUSB", "Version <> found on <>");

                using (var strings = new StringManager(folder))
                {
                    // as MainWindow.InitializeScreenText and GetUpdateList ask for them
                    Assert.Equal("Software 'Update'", strings.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, TextType.Title));
                    Assert.Equal("Check", strings.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, ButtonType.Check));
                    Assert.Equal("Version 2.1 found on USB",
                        strings.GetText(WorkflowType.UpdaterMessage, MessageID.UpdatesUSB.ToString(), new[] { "2.1", "USB" }));
                    // the error texts' file is missing: no text
                    Assert.Null(strings.GetText(WorkflowType.UpdaterError, ErrorID.DiskFull.ToString()));
                }
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
