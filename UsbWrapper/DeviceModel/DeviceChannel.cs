namespace DeviceModel
{
    /// <summary>
    /// Holds the product id and library handle of one opened device; state is the level last
    /// written to its line 2, 0 when opened.
    /// </summary>
    internal class DeviceChannel
    {
        public int GetId()
        {
            return this.id;
        }

        public void SetId(int value)
        {
            this.id = value;
        }

        public int GetState()
        {
            return this.state;
        }

        public void SetState(int value)
        {
            this.state = value;
        }

        public int GetHandle()
        {
            return this.handle;
        }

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
