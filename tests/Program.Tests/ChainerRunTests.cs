using System;
using System.IO;
using System.Reflection;
using TalviTo.Deployment;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so the fixed log and configuration paths
    /// are not shared by two tests at once.
    /// </summary>
    [Collection("DeviceConfig")]
    public class ChainerRunTests
    {
        // ChainerRun's Main reads ChainerMsiConfiguration.xml beside the program: with none it logs "No chained MSIs."
        // and ends; with an MSI listed it asks Windows Installer what to do, and an error there reaches the caller
        // (WiX). Here msi.dll is missing, so that is a DllNotFoundException.
        [Fact]
        public void MainRunsTheListedMsisOrNoneWithoutConfiguration()
        {
            // Main is not public, so it is found by reflection in the assembly that holds
            // CustomActions.
            MethodInfo main = typeof(ChainerRun.CustomActions).Assembly.GetType("ChainerRun.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ChainerMsiConfiguration.ConfigName);
            string log = @"C:\TalviTo\Gen3\LogData\ChainerRun.csv"; // default log folder (no Config\Gen3.xml here)
            // A configuration left by an earlier run is removed, so the first call sees none.
            File.Delete(config);
            try
            {
                main.Invoke(null, new object[] { new string[0] });
                Assert.Contains("info, No chained MSIs.", File.ReadAllText(log));

                File.WriteAllText(config, "<ChainerMsiConfiguration><MsiFile DisplayName=\"SilverSHielD\" FilePath=\"s.msi\" InstallType=\"Install\" /></ChainerMsiConfiguration>");
                // Invoke wraps what Main throws in a TargetInvocationException, so the real error
                // is the inner one.
                var ex = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new string[0] }));
                Assert.IsType<DllNotFoundException>(ex.InnerException);
                Assert.Contains("Exception, System.DllNotFoundException: msi.dll", File.ReadAllText(log));
            }
            finally { File.Delete(config); File.Delete(log); Directory.Delete(@"C:\TalviTo\Gen3\LogData"); }
        }
    }
}
