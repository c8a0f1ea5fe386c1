using System;
using System.Configuration;
using System.IO;
using EvnoLiaActivities;
using EvnoLiaActivities.Base;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another; classes that rewrite the shared
    /// Workflow.config or device settings join it so no two rewrite those files at once.
    /// </summary>
    [Collection("DeviceConfig")]
    public class FlowControl2Tests
    {
        // The pressure summary job (PressureSummary/MonitorExtension) reads sensor histories through SensorHistoryManager.
        [Fact]
        public void SensorHistorySummarizesReadingsSinceStart()
        {
            var manager = new SensorHistoryManager<string>();
            var start = new DateTime(2020, 1, 1, 10, 0, 0);
            // This 9.0 is recorded one second before start, so every summary below must leave it
            // out. If it were counted, Range would be 9 - 1 = 8.
            manager.GetHistory("P1").Record(9.0, start.AddSeconds(-1));
            // Each value also serves as its offset in seconds, so the readings are recorded out of
            // time order (4 s, 1 s, 3 s, 2 s).
            foreach (var v in new[] { 4.0, 1.0, 3.0, 2.0 })
                manager.GetHistory("P1").Record(v, start.AddSeconds(v));

            var history = manager.GetHistory("P1");
            // (4 + 1 + 3 + 2) / 4 = 2.5, and Range is 4 - 1 = 3.
            Assert.Equal(2.5, history.SummarizeValuesSince(SensorHistory.Metric.Average, start));
            Assert.Equal(3.0, history.SummarizeValuesSince(SensorHistory.Metric.Range, start));
            // Sorted, the values are 1, 2, 3, 4. With an even count the upper middle value (3.0)
            // is taken, not the mean of the two middle values (2.5).
            Assert.Equal(3.0, history.SummarizeValuesSince(SensorHistory.Metric.Median, start));
            // Newest is the last reading recorded (2.0), not the one with the latest time (4.0 at
            // 4 s).
            Assert.Equal(2.0, history.SummarizeValuesSince(SensorHistory.Metric.Newest, start));
            Assert.Equal(2.0, history.LastReading.Value);
        }

        [Fact]
        public void SensorHistoryWithoutReadingsInRangeFails()
        {
            var history = new SensorHistoryManager<int>().GetHistory(1);
            history.Record(5.0, new DateTime(2020, 1, 1));
            // A window that holds no readings throws instead of returning a value, so callers must
            // make sure there is data since the start.
            Assert.Throws<IndexOutOfRangeException>(() => history.SummarizeValuesSince(SensorHistory.Metric.Max, new DateTime(2021, 1, 1)));
        }

        // Every activity reads its switches (Simulate, ValveMonitor, ...) from Workflow.config in the exe's ConfigurationPath.
        [Fact]
        public void ActivitySwitchesReadFromWorkflowConfig()
        {
            string dir = Path.GetFullPath(ConfigurationManager.AppSettings["ConfigurationPath"]);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Workflow.config"),
@"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""WorkflowConfiguration"" type=""EvnoLiaActivities.WorkflowConfiguration, TalviTo"" />
  </configSections>
  <WorkflowConfiguration>
    <general>
      <add name=""Simulate"" value=""True"" />
      <add name=""ValveMonitor"" value=""false"" />
      <add name=""StatusLog"" value=""yes"" />
      <add name=""WasteValve"" value=""34"" />
    </general>
  </WorkflowConfiguration>
</configuration>");

            // "True" and "false" parse regardless of case.
            Assert.True(WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate));
            Assert.False(WorkflowConfiguration.Read(GeneralSectionBoolean.ValveMonitor));
            // A switch that is absent from the file reads as false.
            Assert.False(WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateDelay));
            Assert.Equal("34", WorkflowConfiguration.ReadGeneral("WasteValve"));
            // "yes" is not a boolean, so reading it throws.
            Assert.Throws<FormatException>(() => WorkflowConfiguration.Read(GeneralSectionBoolean.StatusLog));
        }

        // CoreCalls.SetupSysLibObj (EvnoLia's Workflow Run, the service host's workflows) simulates the System Interface
        // Board, camera and stage by SimulateSystem and SimulateImaging of the shipped Workflow.config
        [Fact]
        public void ShippedWorkflowConfigSimulatesTheSystemAndImaging()
        {
            // Static cache of the sections already read. It is cleared before and after so this
            // test reads the copied file afresh and later tests do not keep its values.
            var sections = (System.Collections.IDictionary)typeof(WorkflowConfiguration).GetField("m_Sections", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "014_FlowControl2", "config", "Workflow.config"))) dir = dir.Parent;
            string config = Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["ConfigurationPath"]), "Workflow.config");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // Overwrites whatever an earlier test left at this path.
            File.Copy(Path.Combine(dir.FullName, "014_FlowControl2", "config", "Workflow.config"), config, true);
            sections.Clear();
            try
            {
                Assert.True(WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateSystem));
                Assert.True(WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateImaging));
            }
            finally
            {
                sections.Clear();
                File.Delete(config);
            }
        }
    }
}
