using System;
using System.IO;
using System.Threading;
using UsbWrapper;
using Xunit;

// A process that another test starts holds the stand-in's open blocks from its fork to its exec,
// and a block then looks held by another program, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Creates SharedMemoryWrapper as App.OnStartup does; a second SharedMemoryInt32 of the same name
    /// plays the other program, and the Libad4 stand-in's record shows what reached the devices.
    /// The tests of this class share one block, so xunit runs them one after another.
    /// </summary>
    public class UsbWrapperTests : IDisposable
    {
        private const string BlockName = "UsbWrapperSharedMemory";

        private readonly string record = Path.GetTempFileName();

        public UsbWrapperTests()
        {
            Environment.SetEnvironmentVariable("LIBAD4_DEVICES", "LINE00:4711,LINE01:4712");
            Environment.SetEnvironmentVariable("LIBAD4_LOG", this.record);
        }

        public void Dispose()
        {
            File.Delete(this.record);
        }

        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits until the record holds the line first and, after it, the line then.
        /// </summary>
        private void WaitForRecord(string first, string then)
        {
            WaitFor(() =>
            {
                string text = File.ReadAllText(this.record);
                int at = text.IndexOf(first + "\n");
                return at >= 0 && text.IndexOf(then + "\n", at) > at;
            });
        }

        private static void Send(SharedMemoryInt32 other, int slot, int value)
        {
            other.Write(slot, value);
            WaitFor(() => other.Read(slot) == 0);
        }

        private static void Start(SharedMemoryInt32 other)
        {
            other.Write(4, 1);
            WaitFor(() => other.Read(5) == 1);
        }

        /// <summary>
        /// Starts the wrapper, lets the other program turn the run switch on, then runs the test.
        /// </summary>
        private static void WhileRunning(Action<SharedMemoryInt32> test)
        {
            using (SharedMemoryWrapper wrapper = new SharedMemoryWrapper())
            using (SharedMemoryInt32 other = new SharedMemoryInt32(BlockName, 1000))
            {
                Start(other);
                test(other);
            }
        }

        [Fact]
        public void StartUpCreatesTheBlockAndPollsIt()
        {
            using (SharedMemoryWrapper wrapper = new SharedMemoryWrapper())
            using (SharedMemoryInt32 other = new SharedMemoryInt32(BlockName, 1000))
            {
                Assert.False(wrapper.AlreadyExisted);
                Assert.True(other.AlreadyExisted);
                // A command before the run switch is taken and polling goes on.
                Send(other, 13, 1);
                Start(other);
            }
        }

        [Fact]
        public void StartUpOpensTheBlockTheOtherProgramMade()
        {
            using (SharedMemoryInt32 other = new SharedMemoryInt32(BlockName, 1000))
            {
                other.Write(50, 7);
                using (SharedMemoryWrapper wrapper = new SharedMemoryWrapper())
                {
                    Assert.True(wrapper.AlreadyExisted);
                    Assert.Equal(7, wrapper.Read(50));
                }
            }
        }

        [Fact]
        public void RunSwitchOpensAndClosesTheDevices()
        {
            WhileRunning(other =>
            {
                Assert.Equal(new[] { 4711, 4712, 0 }, new[] { other.Read(100), other.Read(101), other.Read(102) });
                other.Write(4, 0);
                WaitFor(() => other.Read(5) == 0);
                Assert.Contains("LINE00 closed\nLINE01 closed\n", File.ReadAllText(this.record));
            });
        }

        [Fact]
        public void RunSwitchWithNoDeviceStillReportsRunning()
        {
            Environment.SetEnvironmentVariable("LIBAD4_DEVICES", "");
            WhileRunning(other => Assert.Equal(0, other.Read(100)));
        }

        [Fact]
        public void PrimaryOutputSwitchesLineOneToTwoThenOff()
        {
            WhileRunning(other =>
            {
                Send(other, 23, 1);
                this.WaitForRecord("LINE01 line 1 = 2", "LINE01 line 1 = 0");
            });
        }

        [Fact]
        public void SecondaryOutputSwitchesLineOneToOneThenOff()
        {
            WhileRunning(other =>
            {
                Send(other, 11, 1);
                this.WaitForRecord("LINE00 line 1 = 1", "LINE00 line 1 = 0");
            });
        }

        [Fact]
        public void LevelSetsLineTwoOfEachDevice()
        {
            WhileRunning(other =>
            {
                Send(other, 12, 5);
                Send(other, 22, 5);
                Assert.Contains("LINE01 line 2 = 5\n", File.ReadAllText(this.record));
                // After a restart the devices are at 0 again, so the same level is written anew.
                other.Write(4, 0);
                WaitFor(() => other.Read(5) == 0);
                Start(other);
                Send(other, 22, 5);
                this.WaitForRecord("LINE01 closed", "LINE01 line 2 = 5");
            });
        }

        [Fact]
        public void LineThreeBlinksWhileRunning()
        {
            WhileRunning(other =>
            {
                this.WaitForRecord("LINE00 line 3 = 1", "LINE00 line 3 = 0");
                Assert.Contains("LINE01 line 3 = 1\n", File.ReadAllText(this.record));
            });
        }

        [Fact]
        public void SharedMemoryInt32SharesOneBlockBetweenTwoObjects()
        {
            Assert.True(SharedMemoryInt32.Test());
        }

        [Fact]
        public void SharedMemoryInt32RefusesBadArguments()
        {
            Assert.Throws<ArgumentException>(() => new SharedMemoryInt32("Bad", 6));
            Assert.Throws<ArgumentException>(() => new SharedMemoryInt32("", 4));
            Assert.Throws<ArgumentException>(() => new SharedMemoryInt32("Bad", 0));
            Assert.Throws<ArgumentException>(() => new SharedMemoryInt32("Bad", 1000004));
            using (SharedMemoryInt32 block = new SharedMemoryInt32("Bad", 4))
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => block.Read(4));
                Assert.Throws<ArgumentOutOfRangeException>(() => block.Write(-1, 0));
            }
        }
    }
}
