using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class HintsTests
    {
        private static float N(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // One `show Hint` answer: each row's centre y, top edge, alpha and ignoreLayout (top row first).
        private static (float y, float top, float alpha, string ignore)[] Rows(string o, int nth)
        {
            string s = o.Split("> show Hint\n")[nth + 1].Split("\n> ")[0];
            return s.Split("/Hint world=(").Skip(1).Select(b =>
            {
                float y = N(Regex.Match(b, @"^[^,]+, ([-\d.]+)").Groups[1].Value);
                Match r = Regex.Match(b, @" rect=\([^,]+, ([-\d.]+), [\d.]+ x ([\d.]+)\)");
                return (y, y + N(r.Groups[1].Value) + N(r.Groups[2].Value), N(Regex.Match(b, @" alpha=([\d.]+)").Groups[1].Value),
                    Regex.Match(b, @"ignoreLayout=(\w+)").Groups[1].Value);
            }).ToArray();
        }

        [Fact]
        public void LobbyHintsDropWhileEditingAndComeBackAfter()
        {
            string o = Example.Run(Example.NewRoot(), string.Join("\n", "wait 0.2", "show Hint", "editor", "wait 0.25", "show Hint",
                "wait 0.25", "show Hint", "hint \"[H] HELP\"", "show Hint", "click DONE", "wait 0.15", "show Hint", "wait 1", "show Hint", "quit", ""), "RWF");
            var home = Rows(o, 0);
            var mid = Rows(o, 1);
            var gone = Rows(o, 2);
            var added = Rows(o, 3);
            var rising = Rows(o, 4);
            var back = Rows(o, 5);
            Assert.Equal(3, home.Length);
            Assert.All(home, r => Assert.True(r.top > 0f && r.alpha == 1f, o));

            // falling, the lowest row furthest and faintest
            for (int i = 1; i < 3; i++)
            {
                Assert.True(mid[i].y - home[i].y < mid[i - 1].y - home[i - 1].y, o);
                Assert.True(mid[i].alpha < mid[i - 1].alpha && mid[0].alpha < 1f, o);
            }
            // about half a second after opening every row is below the bottom edge, unseen; so is one added now
            Assert.All(gone, r => Assert.True(r.top < 0f && r.alpha == 0f, o));
            Assert.Equal(4, added.Length);
            Assert.True(added[3].top < 0f && added[3].alpha == 0f, o);

            // rising after SAVE, the top row first: the share of its way up each row has come
            Func<int, float> done = i => (rising[i].y - added[i].y) / (back[i].y - added[i].y);
            for (int i = 1; i < 4; i++) Assert.True(done(i) < done(i - 1) && done(i) > 0f, o);
            Assert.True(rising[0].alpha > rising[3].alpha, o);
            // home again, laid out by the group: the old rows where they were, the new one a step under them
            float step = home[0].y - home[1].y;
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(i < 3 ? home[i].y : home[2].y - step, back[i].y, 2);
                Assert.True(back[i].alpha == 1f && back[i].ignore == "False", o);
            }
            Assert.DoesNotContain("Lobby hint", o);

            string without = Example.Run(Example.NewRoot(), "editor\nwait 0.5\nshow Hint\nclick DONE\nwait 0.5\nquit\n");
            Assert.Contains("(no object named Hint)", without);
            Assert.DoesNotContain("Lobby hint", without);
        }
    }
}
