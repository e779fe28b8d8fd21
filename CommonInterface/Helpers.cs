using System;

namespace CommonInterface
{
    /// <summary>
    /// Shared by the host program and its plug-ins.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Writes the name of the calling AppDomain, then each assembly loaded in it, one a line.
        /// </summary>
        public static void PrintLoadedAssemblies()
        {
            Console.WriteLine("AppDomain: " + AppDomain.CurrentDomain.FriendlyName);
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Console.WriteLine(assembly.FullName);
            }
        }
    }
}
