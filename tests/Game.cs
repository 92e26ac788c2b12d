using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Tests
{
    // A throwaway game folder with the example's plug-ins, and one run of the example on a script.
    public sealed class Game
    {
        public static readonly string ExampleDir = typeof(Game).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "ExampleDir").Value;

        // The folders an earlier test run left behind are removed once, before the first game.
        static Game()
        {
            foreach (var d in Directory.GetDirectories(Path.GetTempPath(), "cinderwake-test-*")) Directory.Delete(d, true);
        }

        public readonly string Root = Path.Combine(Path.GetTempPath(), "cinderwake-test-" + Guid.NewGuid().ToString("N"));
        public string Plugins => Path.Combine(Root, "BepInEx", "plugins");
        public string Config => Path.Combine(Root, "BepInEx", "config", "com.cinderwake.survivor.cfg");
        public string Log => File.ReadAllText(Path.Combine(Root, "BepInEx", "LogOutput.log"));

        // A settings file, when given, is written before the first start, as a player would edit it.
        public Game(string settings = null)
        {
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Config));
                File.WriteAllText(Config, settings);
            }
            foreach (var f in Directory.GetFiles(Path.Combine(ExampleDir, "BepInEx", "plugins"), "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Plugins, Path.GetRelativePath(Path.Combine(ExampleDir, "BepInEx", "plugins"), f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
        }

        // Every value of the pattern's first group, in order.
        public static float[] All(string text, string pattern) => Regex.Matches(text, pattern)
            .Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

        // N times: wait, then status.
        public static string Every(string wait, int n) => string.Concat(Enumerable.Repeat("wait " + wait + "\nstatus\n", n));

        // Runs the example with the given commands (one per line) and returns what it printed.
        public string Play(string script, params string[] options)
        {
            var file = Path.Combine(Root, "script.txt");
            File.WriteAllText(file, script);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { Path.Combine(ExampleDir, "cinderwake-example.dll"), "--game", Root }.Concat(options).Append(file))
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var errTask = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + errTask.Result;
        }
    }
}
