using System.IO;
using Xunit;

namespace Tests
{
    public class TooMuchHudTests
    {
        [Fact]
        public void WithTooMuchHudHooksSharesThePageAndAppliesTheStarterLookOnce()
        {
            string root = Example.NewRoot();
            string file = Path.Combine(root, "BepInEx", "config", "com.Xomik.TooMuchHUD.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "[Visuals]\nHealth Text Size = 20\n");
            string output = Example.Run(root, "options\nopen TooMuchHUD\nround 2\nframes 2\nshow Player0/HealthBar/Canvas\n"
                + "hit - 1 10\nhit 1 0 20\nheal 0 5\nshow DamageNumber\nshow HealNumber\nshow Player0/HealthBar/Canvas/HealthText\nquit\n", "TooMuchHUD");
            Assert.Contains("TooMuchHUD found: damage/heal colors hooked, health colors hooked, settings on TooMuchHUD's page.", output);
            Assert.Contains("Starter settings applied (2 TooMuchHUD settings set).", output);
            Assert.DoesNotContain("page: Customizations", output);
            Assert.Contains("page: TooMuchHUD", output);
            Assert.Contains("toggle: Show Player Name = False", output);
            Assert.Contains("slider: Player Name Y-Offset = -40 (-100..150)\ntext: Customizations\n", output);
            Assert.Contains("slider: Face Drag Range = 7 (4.5..12)", output);
            // the bar canvas's sorting is what it was before TooMuchHUD's health text raised it
            Assert.Contains("renderMode=WorldSpace overrideSorting=False sortingOrder=0 ", output);
            // a hit with no attacker keeps TooMuchHUD's colour, one with an attacker takes the attacker's DAMAGE colour
            Assert.Contains("text=\"10\" fontSize=30", Line(output, "#FFEB4CFF"));
            Assert.Contains("text=\"20\" fontSize=30", Line(output, "#FF3B30FF"));
            Assert.Contains("text=\"+5\"", Line(output, "#59FF73FF"));
            Assert.Contains("text=\"85\" fontSize=20 ", output);
            string cfg = File.ReadAllText(file);
            Assert.Contains("Health Text Size = 20\n", cfg);
            Assert.Contains("Health Text Y-Offset = 80\n", cfg);

            // a second run sets nothing, even a value put back to TooMuchHUD's default
            File.WriteAllText(file, cfg.Replace("Show Player Name = false", "Show Player Name = true"));
            output = Example.Run(root, "quit\n", "TooMuchHUD");
            Assert.DoesNotContain("Starter settings applied", output);
            Assert.Contains("Show Player Name = true", File.ReadAllText(file));

            // without it nothing is hooked and the plug-in has its own page
            output = Example.Run(Example.NewRoot(), "options\nquit\n");
            Assert.DoesNotContain("TooMuchHUD", output.Replace("(0 TooMuchHUD settings set)", ""));
            Assert.Contains("page: Customizations", output);
        }

        private static string Line(string output, string part)
        {
            foreach (string line in output.Split('\n')) if (line.Contains(part)) return line;
            return "";
        }
    }
}
