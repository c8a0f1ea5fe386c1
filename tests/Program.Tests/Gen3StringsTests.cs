using System;
using System.IO;
using TalviTo.Gen3.Core;
using Xunit;

namespace Program.Tests
{
    public class Gen3StringsTests
    {
        // a program's build output (bin/Debug of its part), where the build puts the screen texts
        public static string Built(string part)
        {
            // Four levels up from bin/Debug of the test project reach the folder holding the
            // parts. For example, tests/Program.Tests/bin/Debug rises to the folder above tests.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", part, "bin", "Debug"));
        }

        [Fact]
        public void GuiReadsTheShippedScreenTextsFromItsResourcesFolder()
        {
            // GuiClientControl.Initialize: new Gen3Strings(<Gen3.xml resources>), "Resources" beside the exe
            using (var strings = new Gen3Strings(Path.Combine(Built("046_Gen3Gui"), "Resources")))
            {
                // These expected strings are the shipped texts themselves, so editing a resource
                // file breaks this test.
                Assert.Equal("Start Run", strings.GetWorkflowText(WorkflowType.Gen3Main, ScreenType.MainMenu, ButtonType.InitiateRun));
                Assert.Equal("Monitor Bottles", strings.GetWorkflowText(WorkflowType.Gen3Administration, ScreenType.MaintenanceManager, ButtonType.Bottles));
                // The "Logs" argument becomes part of the header text.
                Assert.Equal("Download Logs", strings.GetWorkflowText(WorkflowType.Gen3Download, ScreenType.RunSelect, TextType.Header1, "Logs"));
                // Non-text settings such as a visibility flag come back as strings.
                Assert.Equal("True", strings.GetText(WorkflowType.Gen3ChangeReagents, "MonitorBottleLevels2_BarcodeVisible"));
                // "Waste" fills the bottle name in the message.
                Assert.Equal("The Waste bottle is still in place. Remove it to empty it.", strings.GetText(WorkflowType.Gen3EmptyWaste, ErrorID.EmptyWasteNotRemoved.ToString(), new[] { "Waste" }));
                Assert.Equal("Drawer open", strings.GetText(WorkflowType.Gen3RunInProgress, ControlElementType.RunProgressDrawerOpen));
                Assert.Equal("The selected runs were downloaded.", strings.GetText(WorkflowType.Gen3Message, MessageID.RunDownloaded.ToString()));
                // placeholders filled in order
                Assert.Equal("Cartridge C7 was already used by run R1.",
                    strings.GetText(WorkflowType.Gen3Error, ErrorID.CardBarcodeExistsError.ToString(), new[] { "C7", "R1" }));
                // the information window asks for the error by its number
                Assert.StartsWith("No USB drive", strings.GetText(WorkflowType.Gen3Error, ((int)ErrorID.edDriveNotFound).ToString()));
                // The same Next button reads "Delete" here because texts are looked up per
                // workflow.
                Assert.Equal("Delete", strings.GetWorkflowText(WorkflowType.Gen3DeleteRuns, ScreenType.RunSelect, ButtonType.Next));
                // the sets no code asks a key of are there, empty
                Assert.Equal("", strings.GetText(WorkflowType.Gen3StartRun, "RunSelect_Title"));
                Assert.Equal("", strings.GetText(WorkflowType.Gen3MonitorBottles, "RunSelect_Title"));
            }
            // a folder without the files gives no text
            using (var strings = new Gen3Strings(Path.GetTempPath()))
                Assert.Null(strings.GetText(WorkflowType.Gen3Main, MessageID.RunHasBeenCanceled.ToString()));
        }

        [Fact]
        public void ShellReadsTheShippedScreenTextsFromItsResourcesFolder()
        {
            // CustomShellApp MainWindow.Initialize: new Gen3Strings(@"C:\TalviTo\Gen3\Resources"), a file name beside the exe here
            using (var strings = new Gen3Strings(Built("027_CustomShellApp") + @"/C:\TalviTo\Gen3\Resources"))
            {
                // "F8" fills the key named in the label.
                Assert.Equal("Press F8 to stop the start of the instrument software.",
                    strings.GetText(WorkflowType.Gen3ControlElements, ControlElementType.LabelInteruptBoot, new[] { "F8" }));
                Assert.Equal("Advanced User Login", strings.GetWorkflowText(WorkflowType.Gen3Administration, ScreenType.Credentials, TextType.Title));
                Assert.Equal("Starting the instrument software...", strings.GetText(WorkflowType.Gen3Message, MessageID.WaitAppStart.ToString()));
            }
        }
    }
}
