/*
 * Checks a launch count kept in the current user's registry under Test9999. The test seeds ID at
 * 999 and launches the built program under Mono. It expects the window to stay open and ID to
 * become 1000. It then expects the next launch to exit by itself with code 0, leaving ID at 1000.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ELNOVO.Tests
{
    public class StartTests
    {
        // Mono keeps HKCU under HOME, so every child here gets a fresh one of its own.
        readonly string home = Path.Combine(Path.GetTempPath(), "elnovo-home-" + Guid.NewGuid().ToString("N"));

        Process Start(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["HOME"] = home;
            return Process.Start(info);
        }

        // Reads or writes the launch count with Mono's own registry, in a csharp shell under that HOME.
        string Registry(string statement)
        {
            // The backslash-quote pairs become plain quotes once C# and the command line have both
            // parsed them, so the csharp expression sees ordinary string literals.
            Process shell = Start("csharp", "-e \"var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(\\\"Test9999\\\"); " + statement + " key.Close();\"");
            string output = shell.StandardOutput.ReadToEnd().Trim();
            shell.WaitForExit();
            return output;
        }

        [Fact]
        public void LastCountedLaunchOpensTheWindowAndTheNextEndsAtOnce()
        {
            // HOME has to exist before the first child starts with it.
            Directory.CreateDirectory(home);
            Registry("key.SetValue(\\\"ID\\\", \\\"999\\\");");
            string exe = typeof(NT200new).Assembly.Location;

            Process last = Start("mono", "\"" + exe + "\"");
            // Still running after 5 seconds is taken as the window being open, and the process is
            // killed because nothing else will end it.
            Assert.False(last.WaitForExit(5000));
            last.Kill();
            Assert.Equal("1000", Registry("print(key.GetValue(\\\"ID\\\"));"));

            Process past = Start("mono", "\"" + exe + "\"");
            // The launch past the count must end by itself within 30 seconds.
            Assert.True(past.WaitForExit(30000));
            Assert.Equal(0, past.ExitCode);
            Assert.Equal("1000", Registry("print(key.GetValue(\\\"ID\\\"));"));
        }
    }
}
