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
            string output = Example.Run(root, "options\nopen TooMuchHUD\nquit\n", "TooMuchHUD");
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
