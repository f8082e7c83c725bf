/*
 * Tests the service program's start and stop handlers, its instance check driven by command-line
 * switches, the logging service's level threshold and log-file rotation. Tests that touch the
 * program data paths first point WorkDirHelper at a fresh temporary folder. Private members are
 * reached by reflection. The WorkDir collection keeps these tests from running in parallel,
 * because the WorkDirHelper paths are static and one test launches a real service process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Syretro.Common.Helpers;
using Syretro.Common.Logging;
using Syretro.Service;
using Syretro.Service.WCFServices.LoggingService;
using Xunit;

namespace Syretro.Tests.Service
{
    using Program = Syretro.Service.Program;

    /// <summary>
    /// Tests that point the program data folder at a temporary one, or open the service's pipes,
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("WorkDir", DisableParallelization = true)]
    public class WorkDirCollection
    {
        /// <summary>
        /// Creates a uniquely named folder under the temp path and points program data and its Work
        /// subfolder there, isolating each caller from earlier tests. The folder is not deleted
        /// afterwards.
        /// </summary>
        public static string UseTemporaryProgramData()
        {
            var path = Path.Combine(Path.GetTempPath(), "syretro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            WorkDirHelper.ProgramDataPath = path;
            WorkDirHelper.WorkDirectoryPath = Path.Combine(path, "Work");
            return path;
        }
    }

    [Collection("WorkDir")]
    public class ServiceTests
    {
        [Fact]
        public void StartLogsBothHostsAndCleansTheWorkFolderStopCleansAgain()
        {
            var data = WorkDirCollection.UseTemporaryProgramData();
            var logPath = Path.Combine(data, "service.log");
            var logger = new LoggerToTextFileWithMessageSource(logPath);
            logger.Open();
            // The instance is not kept. Only creating it and setting CurrentLogger matter for the
            // handler calls below.
            new Program { CurrentLogger = logger };
            var leftOver = Path.Combine(WorkDirHelper.WorkDirectoryPath, "Crypt", "old");

            // A leftover folder before start lets the assertion show that OnStart removed the
            // whole Work folder. It is recreated before OnStop to check that stopping does the
            // same.
            Directory.CreateDirectory(leftOver);
            // OnStart receives the service argument array, which is empty here.
            CallService("OnStart", new object[] { new string[0] });
            Assert.False(Directory.Exists(WorkDirHelper.WorkDirectoryPath));
            Directory.CreateDirectory(leftOver);
            CallService("OnStop", new object[0]);
            logger.Close();

            Assert.False(Directory.Exists(WorkDirHelper.WorkDirectoryPath));
            var log = File.ReadAllText(logPath);
            // The True suffixes show that both the logging host and the file host reported a
            // successful start.
            Assert.Contains("StartLoggingService(): True", log);
            Assert.Contains("StartFileService(): True", log);
            Assert.Contains("File Service fully stopped", log);
        }

        [Fact]
        public void TestInstanceSeesTheRunningServiceAndKillInstanceEndsIt()
        {
            // Climbs from the test output folder to the service's Debug build, so that build must
            // exist for this test.
            var serviceDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../Syretro.Service/bin/Debug/net48"));
            var program = new Program();
            var testInstance = new List<string> { "--test-instance" };
            // Exit code 0 means no running instance was found; 2 means one was.
            Assert.Equal(0, program.RunInInteractiveMode(testInstance));

            // Runs the service in the foreground under mono-service with a fresh lock file name,
            // so an old lock file cannot block startup.
            var service = Process.Start(new ProcessStartInfo(Path.Combine(serviceDirectory, "Syretro-Service"),
                "/usr/lib/mono/4.5/mono-service.exe --no-daemon -l:" + Path.GetTempFileName() + ".lock -d:. Syretro-Service.exe")
            {
                WorkingDirectory = serviceDirectory,
                UseShellExecute = false
            });
            // Polls up to 100 times at 100 ms, about ten seconds in all, until the running
            // instance is seen.
            for (var i = 0; i < 100 && program.RunInInteractiveMode(testInstance) != 2; i++)
                Thread.Sleep(100);
            Assert.Equal(2, program.RunInInteractiveMode(testInstance));

            program.RunInInteractiveMode(new List<string> { "--kill-instance" });
            // After the kill switch, the process must exit within ten seconds, and the check must
            // then report 0 again.
            Assert.True(service.WaitForExit(10000));
            Assert.Equal(0, program.RunInInteractiveMode(testInstance));
        }

        [Fact]
        public void LoggingServiceWritesLinesThatPassTheThreshold()
        {
            var logPath = Path.GetTempFileName();
            var logger = new LoggerToTextFileWithMessageSource(logPath);
            logger.Open();
            var service = new LoggingService(logger);

            // The default threshold passes Normal but not Detailed. After it is raised to Full,
            // Full lines pass, while the Disabled line must still be absent.
            service.Log("Client", "normal line", LogMessageLevel.Normal);
            service.Log("Client", "detailed line", LogMessageLevel.Detailed);
            service.SetLoggerTreshold(LogMessageLevel.Full);
            service.Log("Client", "full line", LogMessageLevel.Full);
            service.Log("Client", "disabled line", LogMessageLevel.Disabled);
            logger.Close();

            var log = File.ReadAllText(logPath);
            Assert.Contains("Client: normal line", log);
            Assert.DoesNotContain("detailed line", log);
            // The Full line is checked with its level tag before the source, while the Normal line
            // is checked only for source and text.
            Assert.Contains("[Full] Client: full line", log);
            Assert.DoesNotContain("disabled line", log);
        }

        [Fact]
        public void LogRotationKeepsTheFourNewestAndOpensTheNextIndex()
        {
            WorkDirCollection.UseTemporaryProgramData();
            var logs = WorkDirHelper.GetSubDirectory("Logs", true).FullName;
            // Six existing logs are numbered 1 to 6. GetLogger must delete the two oldest and open
            // index 7, leaving five files.
            for (var i = 1; i <= 6; i++)
                File.WriteAllText(Path.Combine(logs, "Logs." + i + ".log"), "");

            // GetLogger is private and static, so it is invoked by reflection with no target and
            // no arguments.
            var logger = (LoggerToTextFileWithMessageSource)typeof(Program)
                .GetMethod("GetLogger", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            logger.Close();

            var names = Array.ConvertAll(Directory.GetFiles(logs), Path.GetFileName);
            Array.Sort(names);
            Assert.Equal(new[] { "Logs.3.log", "Logs.4.log", "Logs.5.log", "Logs.6.log", "Logs.7.log" }, names);
        }

        private static void CallService(string method, object[] args)
        {
            // The handlers are non-public instance methods, so they are invoked on the static
            // Current instance.
            typeof(SyretroService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(SyretroService.Current, args);
        }
    }
}
