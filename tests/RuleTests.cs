using System;
using Customizations;
using UnityEngine;
using Xunit;

// A modpack's bar-scale holder, found by name as Mods.JeusticeBarScale looks for it.
public static class HealthTicks
{
    public static float BarScale = 1f;
}

namespace Tests
{
    // The rules under the colours, styles and face tweaks that the jobs rest on, called directly.
    public class RuleTests
    {
        private static HudPart Part(string name) => Enum.Parse<HudPart>(name);

        private static string Hex(Color? c) => c.HasValue ? ColorUtility.ToHtmlStringRGBA(c.Value) : null;

        // Job 11: a colour button steps on from the entry its token lands on.
        [Theory]
        [InlineData("Ring", "GAME", "#FF3B30")]      // a marker the part does not offer lands on its home
        [InlineData("Bar", "nonsense", "#FF3B30")]   // an unreadable token lands on the home
        [InlineData("Ammo", "ffcc00", "#34C759")]    // bare lower-case hex matches YELLOW
        [InlineData("Ammo", "#123456", null)]        // a custom colour restarts at the home (AMMO's sits at 2)
        public void NextStepsOnFromWhereTheTokenLands(string part, string token, string next)
        {
            Assert.Equal(next, HudColors.Next(Part(part), token));
        }

        // Jobs 11, 12: a colour on no entry is shown as its hex, in itself; a marker DAMAGE lacks still paints it red.
        [Fact]
        public void ACustomColourIsLabelledByItsHexAndAnUnofferedMarkerResolvesToTheHome()
        {
            Assert.Equal("BAR: <color=#123456>#123456</color>", HudColors.Label(HudPart.Bar, "#123456"));
            Assert.Equal("FF3B30FF", Hex(HudColors.Resolve(HudPart.Damage, "GAME")));
        }

        [Theory]
        [InlineData(" 34c759 ", "34C759FF")]     // trimmed, "#" added, any case
        [InlineData("#FFF", "FFFFFFFF")]         // #RGB
        [InlineData("#FF3B3080", "FF3B30FF")]    // alpha forced to 1
        [InlineData("pInK", "FF5FA2FF")]         // a palette name, in the palette's own shade
        [InlineData("#12345G", null)]
        public void ParseReadsHexAndPaletteNames(string value, string rgba)
        {
            Assert.Equal(rgba, Hex(HudColors.Parse(value)));
        }

        // Job 14: the style message, current and older layouts, each part in its place; a bad message is dropped.
        [Theory]
        [InlineData("1|FF0000|00FF00|0000FF|FFFFFF|000000", "3|FF0000|-|00FF00|-|-|0000FF|FFFFFF|000000")]
        [InlineData("2|FF0000|00FF00|0000FF|FFFFFF|000000|123456", "3|FF0000|123456|00FF00|-|-|0000FF|FFFFFF|000000")]
        [InlineData("2|FF0000|00FF00|0000FF|FFFFFF|000000", "3|FF0000|-|00FF00|-|-|0000FF|FFFFFF|000000")]
        [InlineData("3|Red|00FF00|-|-|-|-|-|FF3B30|extra", "3|-|00FF00|-|-|-|-|-|FF3B30")]
        [InlineData("3|-|-|-|-|-|-|-", null)]
        [InlineData("1|FF0000|00FF00|0000FF|FFFFFF", null)]
        public void StyleMessagesMapOntoTheParts(string message, string style)
        {
            Assert.Equal(style, HudStyle.Parse(message)?.Serialize());
        }

        // Job 9: saved tweaks, the older form without colours, numbers clamped, layers ranked, colours cleaned.
        [Theory]
        [InlineData("1|1.5,30,1,0|1,0,0,1|1,0,0,2|1,0,0,3", "2|1.5,30,1,0|1,0,0,1|1,0,0,2|1,0,0,3|~,~,~,~,~,~,~,~")]
        [InlineData("2|9,400,0,5|0.01,-400,1,5|1,0,0,-1|1,0,0,9|ff3b30,SAME,~,junk",
            "2|3,180,0,1|0.2,-180,1,2|1,0,0,0|1,0,0,3|#FF3B30,SAME,~,~,~,~,~,~")]
        [InlineData("1|1,0,0,0|1,0,0,1|1,0,0,2|1,0,0,3|~", null)]
        [InlineData("4|1,0,0,0|1,0,0,1|1,0,0,2|1,0,0,3|~", null)]
        public void SavedTweaksParseIntoTheCurrentForm(string saved, string form)
        {
            Assert.Equal(form, FaceExtras.Parse(saved)?.Serialize());
        }

        // Job 9: a face with only a turn, a flip or a swapped layer is still saved.
        [Theory]
        [InlineData("2|1,5,0,0|1,0,0,1|1,0,0,2|1,0,0,3|~")]
        [InlineData("2|1,0,0,0|1,0,1,1|1,0,0,2|1,0,0,3|~")]
        [InlineData("2|1,0,0,0|1,0,0,1|1,0,0,3|1,0,0,2|~")]
        public void AnyTweakMakesTheFaceNonDefault(string saved)
        {
            Assert.False(FaceExtras.Parse(saved).IsDefault);
        }

        // Jobs 9, 14: a copied face is edited without touching the one it came from.
        [Fact]
        public void ACloneIsIndependent()
        {
            const string s = "2|1.5,30,1,0|1,0,0,1|1,0,0,2|1,0,0,3|#FF3B30,~,~,~,~,~,~,~";
            FaceExtras a = FaceExtras.Parse(s), b = a.Clone();
            Assert.Equal(s, b.Serialize());
            b.Tweaks[0].Scale = 2f;
            b.Tweaks[1].Flip = true;
            b.Colors[0] = null;
            Assert.Equal(s, a.Serialize());
        }

        // Job 20: the demo bullet's trail takes the colour but keeps its fade, and the prefab's gradient is left as it was.
        [Fact]
        public void ATintedTrailKeepsItsFadeAndLeavesTheSource()
        {
            var g = new Gradient { mode = GradientMode.Fixed };
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.green, 0.6f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            Gradient t = Visuals.Tinted(g, Color.red);
            Assert.Equal(new[] { (Color.red, 0f), (Color.red, 0.6f) }, Array.ConvertAll(t.colorKeys, k => (k.color, k.time)));
            Assert.Equal(g.alphaKeys, t.alphaKeys);
            Assert.Equal(GradientMode.Fixed, t.mode);
            Assert.Equal(Color.green, g.colorKeys[1].color);
        }

        // Job 20: a modpack's bar scale is taken only when positive and not 1.
        [Theory]
        [InlineData(1.5f, 1.5f)]
        [InlineData(0f, 1f)]
        [InlineData(1.0005f, 1f)]
        public void BarScaleIsTakenOnlyWhenPositiveAndNotOne(float set, float used)
        {
            HealthTicks.BarScale = set;
            try { Assert.Equal(used, Mods.JeusticeBarScale()); }
            finally { HealthTicks.BarScale = 1f; }
        }
    }
}
