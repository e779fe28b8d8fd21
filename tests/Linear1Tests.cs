using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the example host under Mono, as the README does, and reads what it prints.
    /// </summary>
    public class Linear1Tests
    {
        private static string[] RunHost(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ExampleHost.exe " + string.Join(" ", args))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process host = Process.Start(start))
            {
                string output = host.StandardOutput.ReadToEnd();
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // host from exiting.
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void InitializeNamesThePlugIn()
        {
            Assert.Equal("Linear 1: Linear crack growth from start rev to max speed", RunHost("1000", "3000")[0]);
        }

        [Fact]
        public void CalculateGivesTheRatioFromStartToMaxSpeed()
        {
            string[] lines = RunHost("1000", "3000", "2000", "3500", "500");
            // Expected values fit (speed - start) / (max - start), e.g. (3500 - 1000) / (3000 -
            // 1000) = 1.25; speeds outside the range are not clamped.
            Assert.Equal(new[] { "2000: 0.5", "3500: 1.25", "500: -0.25" }, lines.Skip(1).Take(3));
        }

        [Fact]
        public void CalculateGivesZeroWhenMaxSpeedIsNotAboveStartSpeed()
        {
            Assert.Equal("2000: 0", RunHost("1000", "1000", "2000")[1]);
        }

        [Fact]
        public void PrintLoadedAssembliesListsThePlugInsOwnDomain()
        {
            string[] lines = RunHost("1000", "3000");
            Assert.Equal("AppDomain: Linear1", lines[1]);
            Assert.Contains(lines, line => line.StartsWith("CommonInterface,"));
            Assert.DoesNotContain(lines, line => line.StartsWith("ExampleHost,"));
        }
    }
}
