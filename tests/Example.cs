/*
 * Runs the built example program as a child process, giving it a root folder and a script file
 * written into that root, and returns everything it printed. NewRoot gives each test its own empty
 * temporary root, so config and prefs carry over between runs only within one root. Config reads
 * back the plug-in's config file from a root.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs the example as a user does: a script of commands against a root folder, returning what it prints.
    internal static class Example
    {
        internal static string NewRoot()
        {
            // Format N gives 32 hex digits without hyphens, so each call gets a fresh folder;
            // nothing here deletes it.
            string root = Path.Combine(Path.GetTempPath(), "customizations-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        internal static string Run(string root, string script, string with = null)
        {
            string file = Path.Combine(root, "script.txt");
            // Each run overwrites script.txt in the root, so runs in one root must not overlap.
            File.WriteAllText(file, script);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            psi.ArgumentList.Add("--root");
            psi.ArgumentList.Add(root);
            if (with != null) { psi.ArgumentList.Add("--with"); psi.ArgumentList.Add(with); }
            psi.ArgumentList.Add(file);
            using (var p = Process.Start(psi))
            {
                // stderr is drained on a task while stdout is read here, so neither full pipe can
                // block the child; stderr text is appended after stdout in the result.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output + err.Result;
            }
        }

        internal static string Config(string root)
        {
            return File.ReadAllText(Path.Combine(root, "BepInEx", "config", "com.bravilin.rounds.customizations.cfg"));
        }
    }
}
