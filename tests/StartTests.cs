/*
 * Runs the example program from a fresh root to check start-up. It checks that the plug-in loads
 * after the library it depends on and writes its config file with all its sections. It also checks
 * that values edited by hand are kept, while values out of range are clamped. The second test sets
 * and then clears the modpack title in the config and checks the title screen text.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadsAfterUnboundBindsItsSettingsAndKeepsEditedValues()
        {
            string root = Example.NewRoot();
            string output = Example.Run(root, "quit\n");
            // Both log lines are found by their position in the output, so the load order is read
            // from the order of printing.
            Assert.True(output.IndexOf("Loading [UnboundLib") < output.IndexOf("Loading [Customizations"));
            Assert.Contains("[Info   :Customizations] Customizations 1.0.0 loaded.", output);
            string cfg = Example.Config(root);
            foreach (string section in new[] { "[Ammo Number]", "[Reload Ring]", "[Face Editor]", "[Modpack]", "[Internal]", "[Colors]" })
                Assert.Contains(section, cfg);

            // a value edited in the file is kept, and an out-of-range one is clamped
            File.WriteAllText(Path.Combine(root, "BepInEx", "config", "com.bravilin.rounds.customizations.cfg"),
                cfg.Replace("TextScale = 1.7", "TextScale = 2.4").Replace("RingSize = 1", "RingSize = 10"));
            Example.Run(root, "quit\n");
            cfg = Example.Config(root);
            Assert.Contains("TextScale = 2.4", cfg);
            // RingSize 10 is clamped to 3, the top of the 0.4..3 range shown on the settings page.
            Assert.Contains("RingSize = 3", cfg);
        }

        [Fact]
        public void ModpackTitleStandsInPlaceOfUnbound()
        {
            string root = Example.NewRoot();
            // The first run creates the config, so the empty Title entry exists for the Replace
            // below to fill in.
            Example.Run(root, "quit\n");
            string file = Path.Combine(root, "BepInEx", "config", "com.bravilin.rounds.customizations.cfg");
            File.WriteAllText(file, File.ReadAllText(file).Replace("Title = ", "Title = Test Pack"));
            string output = Example.Run(root, "title\nwait 1\nshow Title/UNBOUND\nquit\n");
            Assert.Contains("text=\"Test Pack\" font='Library Font' fontSize=80", output);
            Assert.Contains("color=#FF8C26FF", output);

            // An empty title puts back the UNBOUND text, in the same font and size.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Title = Test Pack", "Title = "));
            output = Example.Run(root, "title\nwait 1\nshow Title/UNBOUND\nquit\n");
            Assert.Contains("text=\"UNBOUND\" font='Library Font' fontSize=80", output);
        }
    }
}
