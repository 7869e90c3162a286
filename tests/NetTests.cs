/*
 * Runs the example program through a scripted online session and checks what it sends to the other
 * players and how it applies what it receives from them. Sent counts the outgoing message lines in
 * a slice of output, and After narrows that slice to a single step. The first test covers sending
 * style and face tweaks, and taking in a remote style and remote tweaks for joined players. The
 * second test checks that resetting a face sends the default tweaks again.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Job 14: my style and face tweaks go to the others in a room; theirs are taken in.
    public class NetTests
    {
        // What a command printed (its last run), by its echo.
        private static string After(string o, string command) => o.Split("\n> ").Last(s => s.StartsWith(command));

        /// <summary>
        /// Counts outgoing messages by their log line, so a slice with nothing sent gives zero.
        /// </summary>
        private static int Sent(string s) => Regex.Matches(s, "RPC to others").Count;

        [Fact]
        public void StyleAndTweaksAreSharedAndTakenIn()
        {
            // Used unchanged as the first argument of the received tweak message.
            const string sig = "2;0;0;2;0;0;2;0;0;5;0;0";
            string o = Example.Run(Example.NewRoot(), string.Join("\n",
                "editor", "wait 1", "click BIGGER", "click AMMO: DEFAULT", "click DONE", "wait 1", "round 1", "frames 5",
                "online 1", "editor", "wait 1", "click Customizations setting", "click RING: DEFAULT", "click DAMAGE: DEFAULT", "click DONE",
                "wait 0.4", "frames 30", "round 1", "frames 5", "join 2 2",
                "receive StyleNet.RPCA_Style 2 3|-|-|FF3B30|-|-|-|FF3B30|-", "frames 20",
                "show Player0/HealthBar/Canvas/Image/Health", "show Player1/HealthBar/Canvas/Image/Health",
                "receive StyleNet.RPCA_Style 2 9|x", "frames 20", "show Player1/HealthBar/Canvas/Image/Health",
                "receive FaceNet.RPCA_Extras " + sig + " 2|1.5,30,1,0|1,0,0,1|1,0,0,2|1,0,0,3|~,~,~,~,~,~,~,~",
                "show Player1/Face/Eyes 3(Clone)", "join 3 2", "show Player2/Face/Eyes 3(Clone)", "quit", ""));

            // offline nothing; online, three quick colour changes saved: one message half a second later
            Assert.Equal(0, Sent(o.Substring(0, o.IndexOf("> frames 30"))));
            const string style = "RPC to others: StyleNet.RPCA_Style(1, 3|34C759|FF3B30|-|-|-|-|FF9500|-)";
            // After picks the last frames 30 run, which follows the online editor session, so the
            // one batched style message is looked for there.
            Assert.Equal(1, Sent(After(o, "frames 30")));
            Assert.Contains(style, After(o, "frames 30"));
            string start = After(o, "round 1");
            // At the start of the online round both the style and the face tweaks go out again,
            // hence two messages.
            Assert.Equal(2, Sent(start));
            Assert.Contains(style, start);
            Assert.Contains("RPC to others: FaceNet.RPCA_Extras(0;0;0;0;0;0;0;0;0;3;0;0, 2|1.05,0,0,0|1,0,0,1|1,0,0,2|1,0,0,3|#34C759,#FF3B30,~,~,~,~,#FF9500,~)", start);

            // Collects the health fill colour from each show of a Health image, in order: the
            // local player, the joined player after the first style message, and the joined player
            // after the 9|x message, which leaves the earlier red in place.
            string[] fill = Regex.Matches(o, @"Health world=.*\n(?:.*\n)*?\s*Image:.* color=(#\w+)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "#4CD959FF", "#FF3B30FF", "#FF3B30FF" }, fill);
            // Both joined players show the received turn of 30, including player 3, who joins only
            // after the message arrived.
            string[] eyes = Regex.Matches(o, @"Eyes 3\(Clone\) world=.* rot=\(0, 0, (\d+)\)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "30", "30" }, eyes);
            Assert.Equal(2, Regex.Matches(o, @"Eyes 3\(Clone\)[^>]*localScale=\(1\.5, 1\.5, 1\.5\)[^>]*flipX=True").Count);
        }

        [Fact]
        public void AFaceResetToItsDefaultsIsSentAgain()
        {
            string o = Example.Run(Example.NewRoot(), string.Join("\n",
                "online 1", "editor", "wait 1", "click BIGGER", "click DONE", "wait 1", "round 1", "frames 5",
                "editor", "wait 1", "click RESET FACE", "click DONE", "wait 1", "round 1", "frames 5", "quit", ""));
            // After the reset, the second round start sends the default 1,0,0,0 where the first
            // one carried the bigger 1.05.
            Assert.Contains("RPC to others: FaceNet.RPCA_Extras(0;0;0;0;0;0;0;0;0;3;0;0, 2|1,0,0,0|1,0,0,1|1,0,0,2|1,0,0,3|~,~,~,~,~,~,~,~)",
                After(o, "round 1"));
        }
    }
}
