using System.Windows;

namespace UsbWrapper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Held in a field so the wrapper lives as long as the application; no other member reads
        /// it.
        /// </summary>
        private SharedMemoryWrapper sharedMemory;

        protected override void OnStartup(StartupEventArgs e)
        {
            // This is needed to read values posted in the shared memory mapped file.
            sharedMemory = new SharedMemoryWrapper();

            // Runs after the wrapper exists, so setup completes before base startup.
            base.OnStartup(e);
        }
    }
}
