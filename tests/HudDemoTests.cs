using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Job 20: the HUD demo card in Edit Character, looping the player's HUD in the face's colours.
    public class HudDemoTests
    {
        private static float Num(string s, string pattern) => float.Parse(Regex.Match(s, pattern).Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public void DemoFightsTheDummyInTheFaceColours()
        {
            string ammo = "show World/AmmoNumber/Text\n", bar = "show Image/Health\n", nums = "show Numbers/DamageNumber\n";
            string[] s = Example.Run(Example.NewRoot(), "options\nopen Customizations\nclick \"Show Max Ammo (12 / 30)\"\neditor\nframes 1\nshow Customizations.HudDemo/World\n" + ammo + "wait 0.75\n" + ammo
                + "wait 0.55\nshow World/AmmoNumber/ReloadRing\nshow World/Target\n" + nums + "click DAMAGE: DEFAULT\nwait 0.75\n" + bar
                + "wait 0.5\n" + nums + "wait 1.5\n" + bar + nums + "wait 1\n" + bar + "wait 1.9\n" + bar
                + "click AMMO: DEFAULT\nclick BAR: DEFAULT\nframes 12\n" + bar + ammo
                + "show World/Gun/Barrel\nshow Staging/Bullet\nshow Face/Skin\nshow Face/Skin/Particles\nquit\n").Split("\n> show ")[1..];

            Assert.Matches("children=\\[Player, Health bar, Gun, AmmoNumber, Target, Numbers", s[0]);
            // the clip counts down (ShowMax on), then the ring fills on the number while the gun reloads
            Assert.Contains("text=\"3 / 3\"", s[1]);
            Assert.Contains("text=\"2 / 3\"", s[2]);
            Assert.Matches("fillAmount=0\\.[0-9]+ .* color=#FF8822FF .* enabled=True", s[3]);
            // hits on the dummy rise over it in DAMAGE's colour (its default, red)
            float x = Num(s[4], "world=\\(([-0-9.]+),");
            string[] hits = s[5].Split("\n").Where(l => l.Contains("DamageNumber world=")).ToArray();
            Assert.NotEmpty(hits);
            foreach (string h in hits) Assert.InRange(Num(h, "world=\\(([-0-9.]+),"), x - 1f, x + 1f);
            Assert.Contains("text=\"55\"", s[5]);
            Assert.Contains("color=#FF3B30FF", s[5]);
            // the dummy fired back after the first reload: down by 55, then +11 steps back to full
            Assert.InRange(Num(s[6], "fillAmount=([0-9.]+)"), 0.44f, 0.46f);
            Assert.Contains("text=\"+11\"", s[7]);
            Assert.Contains("fillAmount=1 ", s[8]);
            Assert.Contains("color=#4CD959FF", s[8]);
            // DAMAGE cycled to orange: the next hits on the dummy take it
            Assert.Matches("text=\"55\" .* color=#FF9500", s[9]);
            // not after the second reload, again after the third
            Assert.Contains("fillAmount=1 ", s[10]);
            Assert.InRange(Num(s[11], "fillAmount=([0-9.]+)"), 0.3f, 0.99f);
            // BAR to red and AMMO to yellow show within 0.2 s
            Assert.Contains("color=#FF3B30FF", s[12]);
            Assert.Contains("color=#FFCC00", s[13]);
            // drawn from the prefab: the body circle, the gun in team colours, its bullet's trail, the skin's particles in the body
            Assert.Contains("sprite='Circle'", s[4]);
            Assert.Contains("color=#FF8822FF", s[14]);
            Assert.Contains("TrailRenderer: time=0.12 ", s[15]);
            Assert.Contains("localScale=(0.9, 0.9, 0.9)", s[16]);
            Assert.Matches("(?s)particleCount=[1-9].* maskInteraction=VisibleInsideMask", s[17]);
        }
    }
}
