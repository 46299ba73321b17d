using System;
using System.IO;
using TeleportEverything.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeleportEverything.Tests
{
    /// <summary>
    /// The example host in a fresh config folder, with the console captured: tests type commands
    /// into it as a user would and read what it prints.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = System.Console.Out;
        private int _read;

        internal HostSession(params string[] modules)
        {
            Folder = Path.Combine(Path.GetTempPath(), "te-tests-" + Guid.NewGuid().ToString("N"));
            System.Console.SetOut(_output);
            Host = new Host(Folder, modules.Length == 0 ? Host.AllModules : modules, _output);
            Host.Start();
        }

        internal string Folder { get; }
        internal Host Host { get; }

        /// <summary>Runs the commands and returns what they printed.</summary>
        internal string Run(params string[] commands)
        {
            foreach (string command in commands) Host.Execute(command);
            string all = _output.ToString();
            string printed = all.Substring(_read);
            _read = all.Length;
            return printed;
        }

        internal string Cfg(string guid) => File.ReadAllText(Path.Combine(Folder, guid + ".cfg"));

        public void Dispose()
        {
            Host.Quit();
            System.Console.SetOut(_console);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
