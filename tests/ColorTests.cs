/*
 * Drives the example game through Example.Run with a script of commands and checks what it prints.
 * Shows cuts that output into one piece per show command, and Colors and Texts pull colour hexes
 * and label texts out of a piece with regexes, so s[i] in each test is the answer to the i-th show
 * in its script. The tests cover three things: cycling and resetting the editor's colour buttons,
 * saved colours painting player 0 in a round, and moving an old [Colors] section onto a face
 * profile only once.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Jobs 11, 12 and 13: the colour buttons per face, the colours in play, the old colour settings moved once.
    public class ColorTests
    {
        private const string Open = "editor 0\nwait 1\n";
        private const string Labels = "show \"Customizations setting/Text\"\n";

        // A click on the colour button showing PART: WORD (in its colour, or DEFAULT).
        private static string Click(string part, string hex = null, string word = null) =>
            "click \"" + part + ": " + (hex == null ? "DEFAULT" : "<color=" + hex + ">" + word + "</color>") + "\"\n";

        /// <summary>
        /// Index 0 holds the text before the first show and is dropped. Each remaining piece runs
        /// from one show's answer to the next show prompt, so it can also hold the output of
        /// commands in between.
        /// </summary>
        private static string[] Shows(string output) => output.Split("\n> show ")[1..];

        // The colours (graphic colour, not outline) of the objects a show printed, in order.
        private static string[] Colors(string shown) => Regex.Matches(shown, " color=(#\\w{8})").Select(m => m.Groups[1].Value).ToArray();

        private static string[] Texts(string shown) => Regex.Matches(shown, "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ColorButtonsCycleTheirListsAndReset()
        {
            // Each click targets the label the button shows at that moment. From DEFAULT, nine
            // clicks pass through nine colours, and the tenth, on ORANGE, brings AMMO round to
            // DEFAULT again.
            string ammo = Click("AMMO") + Click("AMMO", "#FFCC00", "YELLOW") + Click("AMMO", "#34C759", "GREEN") + Click("AMMO", "#32D7FF", "CYAN")
                + Click("AMMO", "#3B82F6", "BLUE") + Click("AMMO", "#AF52DE", "PURPLE") + Click("AMMO", "#FF5FA2", "PINK")
                + Click("AMMO", "#FFFFFF", "WHITE") + Click("AMMO", "#FF3B30", "RED") + Click("AMMO", "#FF9500", "ORANGE");
            // Labels is shown three times, giving s[0] before any click, s[1] after the clicks and
            // s[2] after RESET COLORS.
            string output = Example.Run(Example.NewRoot(), Open + Labels + ammo + Click("DAMAGE") + Click("BAR BACK") + Click("RING") + Labels
                + "click \"RESET COLORS\"\n" + Labels + "quit\n");
            // That text in the output would mean some scripted name matched no object, and then
            // the checks below would not test what they claim.
            Assert.DoesNotContain("(nothing named", output);
            string[] s = Shows(output);
            // The eight buttons in the order the editor lists them, which is the order Texts
            // returns.
            string[] all = { "AMMO", "RING", "BAR", "BAR BACK", "BAR DEPLETE", "HEALTH", "DAMAGE", "HEALING" };
            Assert.Equal(all.Select(n => n + ": DEFAULT"), Texts(s[0]));
            // AMMO came round to DEFAULT; DAMAGE's default is red, so it steps to orange; BAR BACK offers black first
            Assert.Equal(new[] { "AMMO: DEFAULT", "RING: <color=#FF3B30>RED</color>", "BAR: DEFAULT", "BAR BACK: <color=#1A1A1A>BLACK</color>",
                "BAR DEPLETE: DEFAULT", "HEALTH: DEFAULT", "DAMAGE: <color=#FF9500>ORANGE</color>", "HEALING: DEFAULT" }, Texts(s[1]));
            // Every button is back to DEFAULT, including the three clicked only once.
            Assert.Equal(all.Select(n => n + ": DEFAULT"), Texts(s[2]));
        }

        [Fact]
        public void SavedFaceColorsPaintPlayerZerosBarsAmmoAndRing()
        {
            // The fill, deplete and background shows come in the same order both times, so s[0] to
            // s[2] line up with s[5] to s[7].
            const string bar = "show HealthBar/Canvas/Image/Health\nshow HealthBar/Canvas/Image/White\nshow HealthBar/Canvas/Image\n";
            const string num = "show Customizations.AmmoNumbers/AmmoNumber/Text\n";
            // AMMO ends yellow and RING red. BAR ends orange (DEFAULT, RED, ORANGE), BAR BACK red
            // (DEFAULT, BLACK, RED) and BAR DEPLETE yellow (DEFAULT, RED, ORANGE, YELLOW).
            string pick = Click("AMMO") + Click("RING") + Click("BAR") + Click("BAR", "#FF3B30", "RED")
                + Click("BAR BACK") + Click("BAR BACK", "#1A1A1A", "BLACK") + Click("BAR DEPLETE") + Click("BAR DEPLETE", "#FF3B30", "RED")
                + Click("BAR DEPLETE", "#FF9500", "ORANGE");
            // s[0] to s[3] come from the round after DONE, s[4] is the reload ring after the shoot
            // command, and s[5] to s[8] repeat the bar and number shows after RESET COLORS.
            string output = Example.Run(Example.NewRoot(), Open + pick + "click DONE\nround 2\nframes 20\n" + bar + num
                + "shoot 0 3\nframes 20\nshow Customizations.AmmoNumbers/AmmoNumber/ReloadRing\n"
                + Open + "click \"RESET COLORS\"\nclick DONE\nwait 1\n" + bar + num + "quit\n");
            Assert.DoesNotContain("(nothing named", output);
            // the colours the plug-in captured from the first bar, before painting it
            Match parts = Regex.Match(output, "fill 'Health' (#\\w{8}), deplete 'White' (#\\w{8}), background 'Image' (#\\w{8})");
            // Each value is a full #RRGGBBAA hex. Substring(7) below keeps only the alpha pair,
            // and Substring(0, 7) keeps only the RGB part.
            string fill = parts.Groups[1].Value, deplete = parts.Groups[2].Value, back = parts.Groups[3].Value;
            string[] s = Shows(output);

            // player 0: BAR orange, BAR DEPLETE yellow, BAR BACK red with the back's own alpha; player 1 keeps the game's
            Assert.Equal(new[] { "#FF9500FF", fill }, Colors(s[0]));
            Assert.Equal(new[] { "#FFCC00FF", deplete }, Colors(s[1]));
            // The painted back keeps the captured alpha. For example, a captured #20202080 would
            // make player 0's back #FF3B3080.
            Assert.Equal(new[] { "#FF3B30" + back.Substring(7), back }, Colors(s[2]));
            // Red must differ from the game's own back, or the check above could pass without any
            // painting.
            Assert.NotEqual("#FF3B30", back.Substring(0, 7));
            // ammo[0] is player 0's number in AMMO's yellow, and ammo[1] is the other player's
            // number, which must not take it.
            string[] ammo = Colors(s[3]);
            Assert.Equal("#FFCC00FF", ammo[0]);
            Assert.NotEqual("#FFCC00FF", ammo[1]);
            Assert.StartsWith("#FF3B30", Colors(s[4])[0]);

            // RESET COLORS and DONE: every part of player 0 back to the captured game colour
            Assert.Equal(new[] { fill, fill }, Colors(s[5]));
            Assert.Equal(new[] { deplete, deplete }, Colors(s[6]));
            Assert.Equal(new[] { back, back }, Colors(s[7]));
            // After reset, player 0's number shows #FF8822FF, and the other number keeps the
            // colour it had in the round.
            Assert.Equal(new[] { "#FF8822FF", ammo[1] }, Colors(s[8]));
        }

        [Fact]
        public void OldColorSettingsMoveOnceOntoTheSelectedFace()
        {
            string root = Example.NewRoot();
            string dir = Path.Combine(root, "BepInEx", "config");
            Directory.CreateDirectory(dir);
            // Of the three old entries, only AmmoNumber's Blue is moved, which matches the "Moved
            // 1" line checked below.
            File.WriteAllText(Path.Combine(dir, "com.bravilin.rounds.customizations.cfg"),
                "[Colors]\n\nAmmoNumber = Blue\nHealthBar = notacolor\nDamageNumbers = #FF3B30\n");
            string first = Example.Run(root, Open + "prefs\nquit\n");
            Assert.Contains("[Info   :Customizations] Moved 1 of your color settings onto face profile 1.", first);
            // only AMMO moved, saved with face 0
            Assert.Matches("(?m)^Customizations.Face-0\t2\\|.*\\|#3B82F6,~,~,~,~,~,~,~$", first);
            string cfg = Example.Config(root);
            Assert.DoesNotContain("[Colors]", cfg);
            Assert.DoesNotContain("AmmoNumber =", cfg);
            Assert.Contains("ColorsMovedToFaces = 1", cfg);

            // On a second run the ColorsMovedToFaces guard stops another move, and the AMMO button
            // still shows the moved blue.
            string again = Example.Run(root, Open + Labels + "quit\n");
            Assert.DoesNotContain("Moved", again);
            Assert.DoesNotContain("Colors now live", again);
            Assert.Equal(new[] { "AMMO: <color=#3B82F6>BLUE</color>", "RING: DEFAULT", "BAR: DEFAULT" }, Texts(Shows(again)[0]).Take(3));
            Assert.DoesNotContain("[Colors]", Example.Config(root));
        }
    }
}
