/*
 * Checks the ammo number, its reload ring and their hiding with a sword by running the example on
 * command scripts and searching the printed show dumps. Each test makes a fresh root: its first
 * run writes the plug-in's config there, Set edits keys in that file, and a later run in the same
 * root picks up the new values, so Set must always follow a run. Shows cuts the output into one
 * chunk per show command, in script order, and Image and WorldY pull single values out of one
 * chunk.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Jobs 4, 5 and 6: the ammo number beside each gun, the reload ring on it, both hidden with a sword.
    public class AmmoTests
    {
        private const string Start = "round 1\nframes 10\n";
        /// <summary>
        /// The first test reads a full clip of 3, so the three shots in Emptied leave gun 0 with an
        /// empty clip before the reload starts.
        /// </summary>
        private const string Emptied = Start + "shoot 0 3\nframes 20\n";

        // Changes "Key = value" lines of the plug-in's config (written by an earlier run in that root).
        private static void Set(string root, params string[] lines)
        {
            string file = Path.Combine(root, "BepInEx", "config", "com.bravilin.rounds.customizations.cfg");
            string cfg = File.ReadAllText(file);
            // The key is the text before " = ", and (?m) lets ^ and $ match at each line, so
            // "ShowMax = true" becomes the pattern ^ShowMax = .*$ and replaces that whole line; a
            // key the file lacks leaves the file unchanged without error, and a line with no " = "
            // makes Substring throw.
            foreach (string l in lines) cfg = Regex.Replace(cfg, "(?m)^" + l.Substring(0, l.IndexOf(" = ")) + " = .*$", l);
            File.WriteAllText(file, cfg);
        }

        // What each `show` printed, in order.
        private static string[] Shows(string output) => output.Split("\n> show ")[1..];

        /// <summary>
        /// The dot stops at a line end, so this keeps only the Image component's own line of a
        /// chunk, or an empty string if the chunk has none.
        /// </summary>
        private static string Image(string shown) => Regex.Match(shown, "Image:.*").Value;

        /// <summary>
        /// Takes the second number of world=(x, y, ...) with the invariant culture, so a decimal
        /// point parses whatever the machine's locale.
        /// </summary>
        private static float WorldY(string shown) => float.Parse(Regex.Match(shown, @"world=\([^,]+, ([^,]+),").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public void NumberCountsTheClipBesideTheGun()
        {
            string root = Example.NewRoot();
            string[] s = Shows(Example.Run(root, Start + "show AmmoNumber\nshow AmmoNumber/Text\nshow Populate\nshow Populate/Block\n"
                + "shoot 0 2\nframes 1\nshow AmmoNumber/Text\nframes 5\nshow AmmoNumber/Text\nshoot 0 1\nframes 20\nshow AmmoNumber/Text\n"
                + "wait 2\nshow AmmoNumber/Text\nquit\n"));
            // s[0] to s[3] are the four shows before any shot: the number object, its text,
            // Populate and its Block; with no shots the text reads the full clip of 3.
            Assert.Contains("text=\"3\" fontSize=272", s[1]);
            Assert.Contains("color=#FF8822FF", s[1]);
            Assert.Contains("alpha=0", s[2]);
            Assert.Contains("color=#FF8822FF", s[3]);
            // two shots: the number is still a step behind, then lands on 1
            Assert.Contains("text=\"2\"", s[4]);
            Assert.Contains("text=\"1\"", s[5]);
            // empty: faded out on its last number, then back to the full clip after the reload
            Assert.Contains("text=\"1\"", s[6]);
            Assert.Contains("color=#FF882200", s[6]);
            Assert.Contains("text=\"3\"", s[7]);
            Assert.Contains("color=#FF8822FF", s[7]);

            // The run above wrote the config into this root, so these edits take effect in the
            // next run there.
            Set(root, "ShowMax = true", "HideWhenEmpty = false", "NumberUpDown = 2", "TextScale = 1");
            string[] t = Shows(Example.Run(root, Start + "show AmmoNumber\nshow AmmoNumber/Text\nshoot 0 3\nframes 20\nshow AmmoNumber/Text\nquit\n"));
            Assert.Contains("text=\"3 / 3\" fontSize=160", t[1]);
            Assert.Contains("text=\"0 / 3\"", t[2]);
            Assert.Contains("color=#FF5959FF", t[2]);
            // 1.4 block heights higher: 1.4 * 80 canvas units * 0.002
            Assert.InRange(WorldY(t[0]) - WorldY(s[0]), 0.21f, 0.235f);
        }

        [Fact]
        public void ReloadRingShowsOnTheNumberInsteadOfTheGun()
        {
            string root = Example.NewRoot();
            // A run that only quits writes the config file that Set needs to edit.
            Example.Run(root, "quit\n");
            Set(root, "RingSize = 2");
            string[] s = Shows(Example.Run(root, Emptied + "show AmmoNumber/ReloadRing\nshow Gun0/Ammo/ReloadRing\nwait 2\nshow AmmoNumber/ReloadRing\nquit\n"));
            string ours = Image(s[0]), game = Image(s[1]);
            Assert.Contains("color=#FF8822FF", ours);
            Assert.Contains(" enabled=True", ours);
            Assert.Contains("sizeDelta=(734.4, 734.4)", s[0]);
            Assert.Contains(" enabled=False", game);
            Assert.Contains("currentState=Active", s[1]);
            // The match keeps the "fillAmount=" prefix, so the Contains below demands that our
            // ring prints exactly the same fill as the game's ring.
            string fill = Regex.Match(game, "fillAmount=([0-9.]+)").Value;
            Assert.Matches("fillAmount=0\\.[0-9]+", fill);
            Assert.Contains(fill, ours);
            // Two seconds later, when the first test already sees the full clip again, our ring is
            // disabled.
            Assert.Contains(" enabled=False", Image(s[2]));

            // RingSize = 2 from the earlier edit is still in the file; only RingOnNumber changes
            // for this run.
            Set(root, "RingOnNumber = false");
            s = Shows(Example.Run(root, Emptied + "show AmmoNumber/ReloadRing\nshow Gun0/Ammo/ReloadRing\nquit\n"));
            Assert.Contains(" enabled=False", Image(s[0]));
            Assert.Contains(" enabled=True", Image(s[1]));
        }

        [Fact]
        public void SwordHidesNumberAndRing()
        {
            string root = Example.NewRoot();
            // The same script runs twice, so only the config edit separates the two results.
            string script = Emptied + "sword 0\nwait 1\nshow AmmoNumber\nshow AmmoNumber/ReloadRing\nquit\n";
            string[] s = Shows(Example.Run(root, script));
            Assert.Contains("AmmoNumber (inactive)", s[0]);
            // The ring keeps its own active flag but lies under the inactive number object.
            Assert.Contains("(inactive parent)", s[1]);

            Set(root, "HideWithSword = false");
            s = Shows(Example.Run(root, script));
            Assert.DoesNotContain("inactive", s[0]);
            Assert.Contains(" enabled=True", Image(s[1]));
        }
    }
}
