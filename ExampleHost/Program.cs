using System;
using System.Globalization;
using System.IO;

namespace ExampleHost
{
    /// <summary>
    /// Does the host program's part for Linear1: loads the plug-in into an AppDomain of its own.
    /// Arguments: start speed, max speed, then the speeds to calculate.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppDomain domain = AppDomain.CreateDomain("Linear1");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Linear1.dll");
            Linear1.PlugIn plugIn = (Linear1.PlugIn)domain.CreateInstanceFromAndUnwrap(path, "Linear1.PlugIn");
            plugIn.StartSpeed = double.Parse(args[0], CultureInfo.InvariantCulture);
            plugIn.MaxSpeed = double.Parse(args[1], CultureInfo.InvariantCulture);
            plugIn.Initialize();
            Console.WriteLine(plugIn.Name + ": " + plugIn.Description);
            for (int i = 2; i < args.Length; i++)
            {
                double speed = double.Parse(args[i], CultureInfo.InvariantCulture);
                Console.WriteLine(args[i] + ": " + plugIn.Calculate(speed).ToString(CultureInfo.InvariantCulture));
            }
            plugIn.PrintLoadedAssemblies();
            AppDomain.Unload(domain);
        }
    }
}
