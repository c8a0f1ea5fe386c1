using System.Configuration;
using System.IO;
using System.Linq;
using EvnoLia;
using Xunit;

namespace Program.Tests
{
    [Collection("DeviceConfig")]
    public class ApplicationsTests
    {
        // Help > Docs (MainController.HelpDocs_Executed) documents the open workflow and every child it invokes, each once
        // where the child invokes its parent again.
        [Fact]
        public void ScriptDocumentorWritesHtmlForWorkflowAndChild()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            const string ns = "xmlns=\"http://schemas.microsoft.com/netfx/2009/xaml/activities\" xmlns:g=\"clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities\"";
            File.WriteAllText(Path.Combine(dir, "main.xaml"), "<Activity " + ns + "><Sequence><g:DelayMS Milliseconds=\"50\" /><g:InvokeChildWorkflow WorkflowName=\"child.xaml\" /></Sequence></Activity>");
            File.WriteAllText(Path.Combine(dir, "child.xaml"), "<Activity " + ns + "><Sequence><g:DelayS Seconds=\"2\" /><g:InvokeChildWorkflow WorkflowName=\"main.xaml\" /></Sequence></Activity>");

            string doc = ScriptDocumentor.Process(Path.Combine(dir, "main.xaml"));

            Assert.NotNull(doc);
            string html = File.ReadAllText(doc);
            Assert.Contains("DelayMS", html);
            Assert.Contains("Milliseconds=50", html);
            Assert.Contains("href=\"child.html\"", html);
            string childHtml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(doc), "child.html"));
            Assert.Contains("Seconds=2", childHtml);
            Assert.Contains("href=\"main.html\"", childHtml);
            Directory.Delete(Path.GetDirectoryName(doc), true);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ScriptDocumentorReturnsNullForMissingWorkflow()
        {
            Assert.Null(ScriptDocumentor.Process(Path.Combine(Path.GetTempPath(), "no-such-workflow.xaml")));
        }

        // The designer's toolbox (NanoWorkflowDesigner.Customize) is built from the DeviceConfiguration section;
        // an activity whose category is not listed stops the designer from opening.
        [Fact]
        public void ToolboxConfigurationPutsEachActivityInAListedCategory()
        {
            var config = ConfigurationManager.OpenExeConfiguration(typeof(EvnoLiaConfiguration).Assembly.Location);
            var section = (EvnoLiaConfiguration)config.GetSection("DeviceConfiguration");
            var ids = section.Devices.Cast<DeviceCategoryElement>().Select(d => d.Id).ToList();
            var activities = section.Activities.Cast<ActivityConfigurationElement>().ToList();

            Assert.All(activities, a => Assert.Contains(a.Category, ids));
            Assert.NotEmpty(activities);
        }
    }
}
