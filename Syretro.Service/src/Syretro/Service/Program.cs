/*
 * Entry point of the service executable: Main builds the program with a rotating text-file logger
 * and hands control to the base class Run. In interactive mode it accepts one switch that either
 * tests for other processes named after the service or kills them. In service mode it runs the
 * SyretroService singleton through the service control manager until it stops. Cleanup closes the
 * file logger that GetLogger opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Syretro.Common.Logging;
using Syretro.Common.ManagedProgram;
using Syretro.Common.Helpers;
using System.Diagnostics;
using System.ServiceProcess;

namespace Syretro.Service
{
    public class Program: ServiceProgramBase
    {
        #region Main 
        static int Main(string[] args)
        {
            // CurrentLogger is set in the initializer, before Run starts.
            return new Program()
                {
                     CurrentLogger = GetLogger()
                }.Run(args);
        }

        /// <summary>
        /// Picks the next log file index from the existing files, deletes all but the four newest
        /// indexes and opens Logs.&lt;max+1&gt;. Any failure gives a null logger instead of
        /// stopping startup.
        /// </summary>
        static ILogger GetLogger()
        {
            try
            {
                var logDir = WorkDirHelper.GetSubDirectory("Logs", true);
                if (logDir != null)
                {
                    // Stays 0 when no indexed files exist, so the first file is Logs.1.
                    var maxIndex = 0L;
                    try
                    {
                        var oldFiles = Directory.GetFiles(logDir.FullName, "*" + LoggerToTextFileWithMessageSource.LogFileFullExtension);
                        var filesByIndex = new Dictionary<long, string>(oldFiles.Length);
                        // Captures the digits that sit directly before the extension at the end of
                        // the path, after any single character.
                        var indexPattern = new Regex(@".(\d+)" + Regex.Escape(LoggerToTextFileWithMessageSource.LogFileFullExtension)+"$", RegexOptions.IgnoreCase);
                        for (int i = 0; i < oldFiles.Length; i++)
                        {
                            var fileName = oldFiles[i];
                            var match = indexPattern.Match(fileName);
                            if (match.Success)
                            {
                                try
                                {
                                    // A digit run too long for a long throws here, and that file
                                    // is skipped.
                                    var idx = long.Parse(match.Groups[1].Value);
                                    filesByIndex[idx] = fileName;
                                    if (idx > maxIndex)
                                        maxIndex = idx;
                                }
                                catch {}
                            }
                        }

                        foreach (var item in filesByIndex)
                        {
                            // With indexes 1 to 7, maxIndex is 7, so 1, 2 and 3 are deleted and 4
                            // to 7 remain beside the new Logs.8.
                            if (item.Key <= maxIndex - 4)
                            {
                                try
                                {
                                    File.Delete(item.Value);
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }

                    // Runs even if listing or deleting failed, using whatever maxIndex was reached
                    // by then.
                    var result = new LoggerToTextFileWithMessageSource(Path.Combine(logDir.FullName, "Logs." + (maxIndex + 1) + LoggerToTextFileWithMessageSource.LogFileFullExtension));
                    // Opened inside the outer try, so a failure to open also yields null.
                    result.Open();
                    return result;
                }
                return null;
            }
            catch { return null; }
        }
        #endregion

        #region Ctor
        public Program()
        {
        }
        #endregion

        #region ServiceProgramBase members

        public override string ServiceName
        {
            get { return "Syretro-Service"; }
        }
        public override string Description
        {
            get { return "Syretro file control service"; }
        }
        public override ServiceStartType StartType
        {
            get { return ServiceStartType.Automatic; }
        }

        public override int RunInInteractiveMode(List<string> argsList)
        {
            // Any other argument count, or an unknown switch, just returns the standard success
            // code.
            if (argsList.Count == 1)
            {
                switch (argsList[0])
                {
                    // Exits with code 2 if another process is named after the service. Otherwise it
                    // falls through to the standard success code.
                    case "--test-instance":
                        foreach (var name in new[] { ServiceName })
                        {
                            var processes = System.Diagnostics.Process.GetProcessesByName(name);
                            // The current process is excluded by id, so only other instances
                            // count.
                            if (Array.Exists(processes, p => p.Id != Process.GetCurrentProcess().Id))
                            {
                                return 2;
                            }
                        }
                        break;
                    // Each other process is killed on its own, and failures such as access denied or an
                    // already exited process are ignored.
                    case "--kill-instance":
                        try
                        {
                            var names = new[] { ServiceName };
                            var processes = new List<System.Diagnostics.Process>();
                            for (int i = 0; i < names.Length; i++)
                                processes.AddRange(Process.GetProcessesByName(names[i]));
                            for (int i = 0; i < processes.Count; i++)
                            {
                                try
                                {
                                    if (processes[i].Id != Process.GetCurrentProcess().Id)
                                        processes[i].Kill();
                                }
                                catch { }
                            }
                        }
                        catch { }
                        break;
                }
            }
            return GetStandardSuccessExitCode();
        }

        public override int RunService(List<string> argsList)
        {
            // Blocks until the service stops; the exit code is returned only afterwards.
            ServiceBase.Run(SyretroService.Current);
            return GetStandardSuccessExitCode();
        }
        #endregion

        #region Overrides
        public override bool OnUnhandledException(Exception ex)
        {
            return true;
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            // CurrentLogger is null when GetLogger failed, so the type check also covers that
            // case.
            var logger = CurrentLogger as LoggerToTextFileWithMessageSource;
            if (logger != null)
                logger.Close();
        }
        #endregion
    }
}
