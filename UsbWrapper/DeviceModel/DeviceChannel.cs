namespace DeviceModel
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds the product id and library handle of one opened device; state is the level last
    /// written to its line 2, 0 when opened.
    /// </summary>
    internal class DeviceChannel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetId()
        {
            return this.id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetId(int value)
        {
            this.id = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetState()
        {
            return this.state;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetState(int value)
        {
            this.state = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHandle()
        {
            return this.handle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHandle(int value)
        {
            this.handle = value;
        }

        public DeviceChannel()
        {
        }

        /// <summary>
        /// Handles come from AdOpen and are valid only until Stop closes them.
        /// </summary>
        private int id;
        private int state;
        private int handle;
    }
}
