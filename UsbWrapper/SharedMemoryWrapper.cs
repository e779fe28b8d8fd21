/*
 * Passes commands written into a shared block of 1000 Int32 slots on to an OutputController. A 100
 * ms timer compares slots 0 to 99 with the values seen last. Command slots are acted on and
 * written back to 0, and slot 4 starts or stops the devices. Slot 5 and slots 100 onward report
 * state back. One lock object keeps scans and the device shutdown in Dispose from overlapping.
 */
namespace UsbWrapper
{
    public partial class SharedMemoryWrapper : SharedMemoryInt32
    {
        /// <summary>
        /// Maps the block that the other program writes, then polls its command slots every 100 ms,
        /// well inside the controller's one-second tick.
        /// </summary>
        public SharedMemoryWrapper()
            : base("UsbWrapperSharedMemory", 1000)
        {
            this.controller = new DeviceController.OutputController();
            // Used only as the lock object for scans and Dispose.
            this.syncRoot = new System.Collections.Queue();
            this.InitialiseValues();
            this.timer = new System.Timers.Timer(100.0);
            this.timer.Elapsed += this.OnTimerElapsed;
            this.timer.Enabled = true;
        }

        /// <summary>
        /// Stops polling and waits for a scan under way before the devices are closed and the block
        /// is unmapped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
                lock (this.syncRoot)
                {
                    this.StopDevices();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// lastValues starts at all zeros, so any nonzero slot counts as a change on the first
        /// scan: a block that already existed with slot 4 at 1 starts the devices at once. Only the
        /// creator clears the block, so an opener that attaches later keeps the values already
        /// written.
        /// </summary>
        private void InitialiseValues()
        {
            if (!this.Initialised)
            {
                return;
            }
            this.lastValues = new int[base.Size];
            if (!base.AlreadyExisted)
            {
                base.Clear();
            }
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A scan still running, or a Dispose in progress, makes this tick skip instead of
            // waiting.
            if (!System.Threading.Monitor.TryEnter(this.syncRoot))
            {
                return;
            }
            try
            {
                for (int index = 0; index < 100; index++)
                {
                    int value = base.Read(index);
                    // Command slots never update lastValues, which stays 0. So only nonzero values
                    // reach the controller, and the write back to 0 is not seen as a new change.
                    // Switching off comes from the controller's countdowns. Example: writing 7 to
                    // slot 12 calls SetLevel(0, 7), and the slot then reads 0 again.
                    if (this.lastValues[index] != value)
                    {
                        // Slots 13 and 23 are one-shot primary-output commands for device 0 and
                        // device 1.
                        if ((index == 13) || (index == 23))
                        {
                            int primaryIndex = (index == 13) ? 0 : 1;
                            this.controller.SetPrimaryOutput(primaryIndex, value != 0);
                            base.Write(index, 0);
                        }
                        else if ((index == 11) || (index == 21))
                        {
                            int secondaryIndex = (index == 11) ? 0 : 1;
                            this.controller.SetSecondaryOutput(secondaryIndex, value != 0);
                            base.Write(index, 0);
                        }
                        else if ((index == 12) || (index == 22))
                        {
                            int channel = (index == 12) ? 0 : 1;
                            this.controller.SetLevel(channel, value);
                            base.Write(index, 0);
                        }
                        else
                        {
                            // Any changed value other than 1, including 0, stops the devices.
                            // Because lastValues is updated, a repeated value is acted on only
                            // once.
                            if (index == 4)
                            {
                                if (value == 1)
                                {
                                    this.StartDevices();
                                }
                                else
                                {
                                    this.StopDevices();
                                }
                            }
                            this.lastValues[index] = value;
                        }
                    }
                }
            }
            finally
            {
                // The lock is released even when a scan throws, so later ticks still scan.
                System.Threading.Monitor.Exit(this.syncRoot);
            }
        }

        /// <summary>
        /// Slots 100 to 109 are cleared before the ids of the opened devices are written from slot
        /// 100 onward, in LINE order. Slot 5 becomes 1 even when no device opened.
        /// </summary>
        private void StartDevices()
        {
            for (int i = 100; i < 110; i++)
            {
                base.Write(i, 0);
            }
            this.controller.Start();
            for (int j = 0; j < this.controller.GetDevices().Count; j++)
            {
                base.Write(100 + j, this.controller.GetDevices()[j].GetId());
            }
            base.Write(5, 1);
        }

        private void StopDevices()
        {
            if (this.controller.IsRunning())
            {
                this.controller.Stop();
            }
            base.Write(5, 0);
        }

        private readonly DeviceController.OutputController controller;
        private int[] lastValues;
        private readonly System.Collections.Queue syncRoot;
        private readonly System.Timers.Timer timer;
    }
}
