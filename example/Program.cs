/*
 * Reads the config folder and an optional module list from the arguments, builds and starts a
 * Host, and passes it one line of standard input at a time until "quit" or the end of input.
 */
using System;
using System.Linq;

namespace TeleportEverything.Example
{
    /// <summary>
    /// Usage: TeleportEverything.Example CONFIG_FOLDER [Creatures,Carts,Boats,QuickTeleport,Items|none]
    /// then one command a line on standard input ("help" lists them).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no config folder it prints the usage and exits with code 2.
            if (args.Length < 1)
            {
                System.Console.Error.WriteLine("usage: TeleportEverything.Example CONFIG_FOLDER [module,module,...|none]");
                return 2;
            }

            // "none" is filtered out below, so "none" loads no modules and "Carts,none" loads only
            // Carts.
            string[] modules = args.Length > 1 ? args[1].Split(',', StringSplitOptions.RemoveEmptyEntries) : Host.AllModules;
            var host = new Host(args[0], modules.Where(m => m != "none"), System.Console.Out);
            host.Start();
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                if (!host.Execute(line)) return 0;
            }

            host.Quit();
            return 0;
        }
    }
}
