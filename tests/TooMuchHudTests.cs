using System.IO;
using Xunit;

namespace Tests
{
    // Job 15: working beside TooMuchHUD.
    public class TooMuchHudTests
    {
        private const string Text0 = "show Player0/HealthBar/Canvas/HealthText\n";

        [Fact]
        public void WithTooMuchHudNumbersTakeFaceColorsThePageIsSharedAndTheStarterLookIsAppliedOnce()
        {
            string root = Example.NewRoot();
            string file = Path.Combine(root, "BepInEx", "config", "com.Xomik.TooMuchHUD.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "[Visuals]\nHealth Text Size = 20\n");
            // player 1's DAMAGE orange; player 0's HEALTH and HEALING red, then HEALTH orange
            string output = Example.Run(root, "options\nopen TooMuchHUD\neditor 1\nwait 1\nclick \"DAMAGE: DEFAULT\"\nclick DONE\n"
                + "editor 0\nwait 1\nclick \"HEALTH: DEFAULT\"\nclick \"HEALING: DEFAULT\"\nclick DONE\nround 2\nframes 2\nshow Player0/HealthBar/Canvas\n"
                + "hit - 1 10\nhit 1 0 20\nheal 0 5\nshow DamageNumber\nshow HealNumber\nwait 1\n" + Text0
                + "editor 0\nwait 1\nclick \"HEALTH: <color=#FF3B30>RED</color>\"\nclick DONE\nwait 1\n" + Text0 + "quit\n", "TooMuchHUD");
            Assert.DoesNotContain("(no ", output);
            Assert.DoesNotContain("(nothing named", output);
            Assert.Contains("TooMuchHUD found: damage/heal colors hooked, health colors hooked, settings on TooMuchHUD's page.", output);
            Assert.Contains("Starter settings applied (2 TooMuchHUD settings set).", output);
            Assert.DoesNotContain("page: Customizations", output);
            Assert.Contains("page: TooMuchHUD", output);
            Assert.Contains("toggle: Show Player Name = False", output);
            Assert.Contains("slider: Player Name Y-Offset = -40 (-100..150)\ntext: Customizations\n", output);
            Assert.Contains("slider: Face Drag Range = 7 (4.5..12)", output);
            string cfg = File.ReadAllText(file);
            Assert.Contains("Health Text Size = 20\n", cfg);
            Assert.Contains("Health Text Y-Offset = 80\n", cfg);

            // the bar canvas's sorting is what it was before TooMuchHUD's health text raised it
            Assert.Contains("renderMode=WorldSpace overrideSorting=False sortingOrder=0 ", output);
            // no attacker: TooMuchHUD's own colour; player 1 hits player 0: player 1's DAMAGE; a heal: the healed player's HEALING
            Assert.Matches("text=\"10\" fontSize=30 [^\n]* color=#FFEB4CFF", output);
            Assert.Matches("text=\"20\" fontSize=30 [^\n]* color=#FF9500FF", output);
            Assert.Matches("text=\"\\+5\" fontSize=30 [^\n]* color=#FF3B30FF", output);
            // the health text in its player's HEALTH colour, repainted when the face's colours change
            string[] texts = output.Split(Text0);
            Assert.Matches("text=\"85\" fontSize=20 [^\n]* color=#FF3B30FF", texts[1]);
            Assert.Matches("text=\"85\" fontSize=20 [^\n]* color=#FF9500FF", texts[2]);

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
    }
}
