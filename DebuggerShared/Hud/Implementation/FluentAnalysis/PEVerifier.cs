/*
 * Runs peverify.exe on an assembly and throws when the tool reports failure. It looks for the tool
 * in a fixed set of Windows SDK folders. If none contains it, it prints a warning and returns
 * without checking anything. The tool's standard output is captured and put into the exception
 * message on a non-zero exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    internal class PEVerifier
    {
        /// <summary>
        /// Candidate tool folders, tried in the dictionary's enumeration order. Only the values are
        /// used; the keys play no part.
        /// </summary>
        private static readonly Dictionary<string, string> SDKDir = new Dictionary<string, string>
        {
            {"sdk8dir", @"C:\Program Files (x86)\Microsoft SDKs\Windows\v8.0A\bin\NETFX 4.0 Tools\x64"},
            {"sdkDir", @"C:\Program Files (x86)\Microsoft SDKs\Windows\v7.0A\Bin\NETFX 4.0 Tools"}
        };

        public static void PEVerify(string assemblyLocation)
        {
            using (var process = new Process())
            {
                var peVerifyLocation = string.Empty;
                // When no candidate exists, this holds the last path tried, so the File.Exists
                // check below is what detects that the tool is missing.
                peVerifyLocation = GetPEVerifyLocation(peVerifyLocation);
                if (!File.Exists(peVerifyLocation))
                {
                    Console.WriteLine("Warning: PEVerify.exe could not be found. Skipping test.");
                    return;
                }

                process.StartInfo.FileName = peVerifyLocation;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // The path is quoted so that folders with spaces stay one argument.
                process.StartInfo.Arguments = "\"" + assemblyLocation + "\" /VERBOSE /NOLOGO";
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                // Reads all output before WaitForExit, so the child process cannot block on a full
                // output pipe while this code waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                var exceptionMessage = string.Format("PEVerify Exit Code: {0}", process.ExitCode);
                if (process.ExitCode == 0)
                {
                    return;
                }

                Console.WriteLine(output);
                throw new Exception(exceptionMessage + Environment.NewLine + "PEVerify output: " + Environment.NewLine + output);
            }
        }

        /// <summary>
        /// Returns the first candidate path that exists. Otherwise it returns the last path built,
        /// or the argument unchanged if every folder entry is empty.
        /// </summary>
        private static string GetPEVerifyLocation(string peVerifyLocation)
        {
            foreach (var dir in SDKDir.Values.Where(dir => !string.IsNullOrEmpty(dir)))
            {
                peVerifyLocation = Path.Combine(dir, "peverify.exe");
                if (File.Exists(peVerifyLocation))
                {
                    break;
                }
            }
            return peVerifyLocation;
        }
    }
}
