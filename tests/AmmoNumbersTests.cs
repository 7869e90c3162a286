using System.IO;
using Xunit;

namespace Tests
{
    public class AmmoNumbersTests
    {
        [Fact]
        public void OldModSettingsCopiedOnceAndTheModSwitchedOff()
        {
            // the old mod's file: an unreadable HideBlocks, no NumberUpDown; this plug-in has its own values for those
            string root = Example.NewRoot();
            string dir = Path.Combine(root, "BepInEx", "config");
            Directory.CreateDirectory(dir);
            string old = Path.Combine(dir, "com.bravilin.rounds.ammonumbers.cfg");
            File.WriteAllText(old, "[Display]\nTextScale = 2.2\nShowMax = true\nEmptyColor = 3366CCFF\nHideBlocks = maybe\n\n[Colors]\nAmmoNumber = Green\n");
            File.WriteAllText(Path.Combine(dir, "com.bravilin.rounds.customizations.cfg"), "[Ammo Number]\nHideBlocks = false\nNumberUpDown = 1.5\n");
            string output = Example.Run(root, "quit\n");
            Assert.Contains("[Info   :Customizations] Copied your AmmoNumbers settings.", output);
            string cfg = Example.Config(root);
            foreach (string line in new[] { "TextScale = 2.2", "ShowMax = true", "EmptyColor = 3366CCFF", "AmmoNumber = Green",
                "HideBlocks = false", "NumberUpDown = 1.5", "CountDownStep = 0.06", "CopiedAmmoNumbersSettings = 1" })
                Assert.Contains(line, cfg);

            // a later run, with the old mod installed, copies nothing even after its file changed, and switches it off:
            // in a round its label is not there, this plug-in's number is
            File.WriteAllText(old, File.ReadAllText(old).Replace("TextScale = 2.2", "TextScale = 3"));
            output = Example.Run(root, "round 2\nframes 2\nshow AmmoNumbers.Label\nshow AmmoNumber\nquit\n", "AmmoNumbers");
            Assert.Contains("(no object named AmmoNumbers.Label)", output);
            Assert.Contains("Customizations.AmmoNumbers/AmmoNumber world=", output);
            Assert.DoesNotContain("Copied your", output);
            Assert.Contains("[Warning:Customizations] AmmoNumbers is installed too.", output);
            Assert.Contains("TextScale = 2.2", Example.Config(root));

            // no file: nothing copied, the guard set all the same
            root = Example.NewRoot();
            output = Example.Run(root, "quit\n");
            Assert.DoesNotContain("Copied your", output);
            cfg = Example.Config(root);
            Assert.Contains("TextScale = 1.7", cfg);
            Assert.Contains("CopiedAmmoNumbersSettings = 1", cfg);
        }
    }
}
