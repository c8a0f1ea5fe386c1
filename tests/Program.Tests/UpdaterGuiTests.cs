using System;
using System.IO;
using UpdaterGui;
using Xunit;

namespace Program.Tests
{
    public class UpdaterGuiTests
    {
        [Fact]
        public void ScreenTextsComeFromTheUpdaterResourceFiles()
        {
            // MainWindow's StringManager(@"C:\Talvito\Gen3\Resources\"): a file name beside the exe here
            using (var strings = new StringManager(Gen3StringsTests.Built("043_UpdaterGui") + @"/C:\Talvito\Gen3\Resources\"))
            {
                // as MainWindow.InitializeScreenText and GetUpdateList ask for them
                Assert.Equal("Software Update", strings.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, TextType.Title));
                // Buttons are looked up by the same workflow and screen keys as the title, with a
                // ButtonType in place of the TextType.
                Assert.Equal("Check", strings.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.MainMenu, ButtonType.Check));
                Assert.Equal("Restart", strings.GetWorkflowText(WorkflowType.UpdaterMain, ScreenType.Install, ButtonType.Reboot));
                // a patch found: string.Format(GetMessageText(UpdatesUSB), version)
                Assert.Equal("Update 2.1 is available on the USB drive. Tap Begin to install it.",
                    string.Format(strings.GetText(WorkflowType.UpdaterMessage, MessageID.UpdatesUSB.ToString()), "2.1"));
                // Messages and errors are keyed by the enum member's name, so renaming a MessageID
                // or ErrorID member breaks the lookup.
                Assert.Equal("There is not enough disk space for the update.", strings.GetText(WorkflowType.UpdaterError, ErrorID.DiskFull.ToString()));
            }
        }
    }
}
