using System.Collections.Generic;

namespace DeviceController
{
    using System;
    using System.Runtime.CompilerServices;

    internal class OutputController
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start()
        {
            // A running controller is stopped first, so its handles are closed before the list is
            // rebuilt. When no device opens, the timer stays disabled, IsRunning stays false and
            // the index checks turn later commands into no-ops.
            if (this.IsRunning())
            {
                this.Stop();
            }
            this.SetDevices(this.OpenDevices());
            if (this.GetDevices().Count != 0)
            {
                this.ResetOutputs();
                this.timer.Enabled = true;
                this.SetRunning(true);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            // A tick and the commands take turns on this object; running is cleared so a tick that
            // waited for Stop does not blink again.
            this.SetRunning(false);
            this.timer.Enabled = false;
            this.ResetOutputs();
            foreach (DeviceModel.DeviceChannel device in this.GetDevices())
            {
                Interop.NativeMethods.AdClose(device.GetHandle());
            }
            this.GetDevices().Clear();
        }

        private void ResetOutputs()
        {
            foreach (DeviceModel.DeviceChannel device in this.GetDevices())
            {
                this.SetLine(device.GetHandle(), 3, 0);
                this.SetLine(device.GetHandle(), 1, 0);
                this.SetLine(device.GetHandle(), 2, 0);
                this.SetLine(device.GetHandle(), 3, 0);
            }
        }

        /// <summary>
        /// Tries LINE00, LINE01 and so on until AdOpen returns -1, so devices must answer on
        /// consecutive numbers. With two devices, LINE00 and LINE01 open, LINE02 fails, and the
        /// list ends with two entries. A device's list index is the number in its name.
        /// </summary>
        private List<DeviceModel.DeviceChannel> OpenDevices()
        {
            this.SetDevices(new List<DeviceModel.DeviceChannel>());
            int handle = 0;
            int lineNumber = 0;
            while (handle != -1)
            {
                handle = Interop.NativeMethods.AdOpen($"LINE{lineNumber++:00}");
                if (handle != -1)
                {
                    int id = this.ReadDeviceId(handle);
                    DeviceModel.DeviceChannel item = new DeviceModel.DeviceChannel();
                    item.SetId(id);
                    item.SetHandle(handle);
                    this.GetDevices().Add(item);
                }
            }
            return this.GetDevices();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetPrimaryOutput(int index, bool on)
        {
            if (index >= this.GetDevices().Count)
            {
                return;
            }
            if (this.secondaryCountdown == 0)
            {
                this.SetLine(this.GetDevices()[index].GetHandle(), 1, on ? 2 : 0);
            }
            this.primaryCountdown = (on ? 2 : 0);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetSecondaryOutput(int index, bool on)
        {
            if (index >= this.GetDevices().Count)
            {
                return;
            }
            this.SetLine(this.GetDevices()[index].GetHandle(), 1, on ? 1 : 0);
            this.secondaryCountdown = (on ? 2 : 0);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetLevel(int index, int level)
        {
            if (index >= this.GetDevices().Count)
            {
                return;
            }
            // Each device keeps the level last written to it, so only a change is written.
            if (this.GetDevices()[index].GetState() != level)
            {
                this.GetDevices()[index].SetState(level);
                this.SetLine(this.GetDevices()[index].GetHandle(), 2, level);
            }
        }

        /// <summary>
        /// Both arrays match their SizeConst lengths, as the marshaller expects. 0x128 (296) is 4 +
        /// 4 + 0x20 + 0x100, the struct's size with one-byte chars. The return code is not checked,
        /// so the id is whatever productId holds after the call, which starts at 0.
        /// </summary>
        public int ReadDeviceId(int handle)
        {
            Interop.NativeMethods.ProductInfo devInfo = new Interop.NativeMethods.ProductInfo
            {
                name = new char[0x20],
                description = new char[0x100]
            };
            Interop.NativeMethods.AdGetProductInfo(handle, 0, ref devInfo, 0x128);
            return devInfo.productId;
        }

        /// <summary>
        /// Runs on a pool thread. The instance lock makes it wait for a command in progress and
        /// lets its nested SetPrimaryOutput and SetLevel calls re-enter. Blinking needs running,
        /// but the countdowns advance on every tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.IsRunning())
            {
                this.blinkState = !this.blinkState;
                foreach (DeviceModel.DeviceChannel device in this.GetDevices())
                {
                    this.SetLine(device.GetHandle(), 3, this.blinkState ? 1 : 0);
                }
            }
            if (this.primaryCountdown > 1)
            {
                this.primaryCountdown--;
            }
            else if (this.primaryCountdown != 0)
            {
                for (int i = 0; i < this.GetDevices().Count; i++)
                {
                    this.SetPrimaryOutput(i, false);
                    if (this.secondaryCountdown == 0)
                    {
                        this.SetLevel(i, 0);
                    }
                }
            }
            if (this.secondaryCountdown > 1)
            {
                this.secondaryCountdown--;
                return;
            }
            if (this.secondaryCountdown != 0)
            {
                for (int j = 0; j < this.GetDevices().Count; j++)
                {
                    this.SetSecondaryOutput(j, false);
                    if (this.primaryCountdown == 0)
                    {
                        this.SetLevel(j, 0);
                    }
                }
            }
        }

        /// <summary>
        /// handle comes from AdOpen; pins outside 1 to 3 are refused without touching the hardware.
        /// </summary>
        private bool SetLine(int handle, int pin, int level)
        {
            if ((pin <= 0) || (pin > 3))
            {
                return false;
            }
            // Direction and value are written on every call with the same pin bits, so no separate
            // setup step comes before a write.
            int pinCfgBits = 0x3000000 | pin;
            Interop.NativeMethods.AdSetLineDirection(handle, pinCfgBits, 0);
            Interop.NativeMethods.AdDiscreteOut(handle, pinCfgBits, 0, level);
            return true;
        }

        public bool IsRunning()
        {
            return this.running;
        }

        private void SetRunning(bool value)
        {
            this.running = value;
        }

        public List<DeviceModel.DeviceChannel> GetDevices()
        {
            return this.devices;
        }

        public void SetDevices(List<DeviceModel.DeviceChannel> value)
        {
            this.devices = value;
        }

        /// <summary>
        /// The timer fires every 1000 ms once Start enables it. The empty list lets Stop and the
        /// index checks work before any Start.
        /// </summary>
        public OutputController()
        {
            this.timer = new System.Timers.Timer(1000.0)
            {
                Enabled = false
            };
            this.timer.Elapsed += this.OnTimerElapsed;
            this.devices = new List<DeviceModel.DeviceChannel>();
        }

        private bool blinkState;
        /// <summary>
        /// Both countdowns count timer ticks: 2 after an on command and 0 when idle or switched
        /// off.
        /// </summary>
        private int primaryCountdown;
        private int secondaryCountdown;
        private readonly System.Timers.Timer timer;
        private bool running;
        private List<DeviceModel.DeviceChannel> devices;
    }
}
