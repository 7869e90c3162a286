using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Jobs 17, 18 and 19: Edit Character restyled, its item grid paged, the saved-face squares.
    public class RestyleTests
    {
        private static string[] Shows(string output) => output.Split("\n> show ")[1..];

        private static float N(string s, string pattern) => float.Parse(Regex.Match(s, pattern).Groups[1].Value, CultureInfo.InvariantCulture);

        private static float X(string shown) => N(shown, @"world=\(([-\d.]+),");

        private static float[] Rect(string shown) => Regex.Match(shown, @"offsetMin=\(([-\d.]+), ([-\d.]+)\) offsetMax=\(([-\d.]+), ([-\d.]+)\)")
            .Groups.Values.Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();

        private static bool[] Active(string[] shown) => shown.Select(x => !x.Split('\n')[1].Contains("inactive")).ToArray();

        private static float Y(string shown) => N(shown, @"anchoredPosition=\(0, ([-\d.]+)\)");

        [Fact]
        public void TheScreenIsRestyledInCardsWithASlidingTabHighlight()
        {
            string[] tabs = { "Eyes", "Mouths", "Details", "Details 2" };
            string[] cards = { "LeftCard", "ItemsCard", "HudDemo", "Credit" };
            const string c2 = "show CharacterCreator 2/Canvas/", hl = "show Customizations.TabHighlight\n";
            string o = Example.Run(Example.NewRoot(), "round 1\neditor 1\nshow Customizations.LeftCard\nwait 1\n"
                + string.Concat(cards.Select(c => "show Customizations." + c + "\n")) + string.Concat(tabs.Select(t => c2 + "Categories/" + t + "\n"))
                + c2 + "Items/Eyes 2\n" + c2 + "Toggler/DONE\nshow DONE/Text\nshow Saved Face 8\n" + hl + "click Mouths\n" + hl + "frames 16\n" + hl
                + "frames 5\n" + hl + "quit\n");
            Assert.Contains("Edit Character restyled: screen 1920 x 1080 units, 14 columns", o);
            string[] s = Shows(o);
            Assert.Contains("localScale=(0, 0, 0)", s[0]);
            // the four cards inside the screen, none over another, back at their rest scale
            float[][] r = s[1..5].Select(Rect).ToArray();
            foreach (float[] a in r) Assert.True(a[0] >= -960f && a[2] <= 960f && a[1] >= -540f && a[3] <= 540f);
            for (int i = 0; i < 4; i++)
                for (int j = i + 1; j < 4; j++)
                    Assert.True(r[i][2] <= r[j][0] || r[j][2] <= r[i][0] || r[i][3] <= r[j][1] || r[j][3] <= r[i][1], cards[i] + " over " + cards[j]);
            Assert.All(s[1..11].Append(s[13]), x => Assert.Contains("localScale=(1, 1, 1)", x));
            Assert.All(s[5..9], x => Assert.InRange(N(x, @"sizeDelta=\(([\d.]+),"), 60f, 130f));
            // rounded tiles in the tile colour, SAVE in player 1's colour (blue)
            Assert.Matches("ProceduralImage: BorderWidth=0 [^\n]* color=#292B36FF ", s[9]);
            Assert.Contains("UniformModifier: Radius=7 ", s[9]);
            Assert.Contains("color=#3388FFEB", s[10]);
            Assert.Contains("text=\"SAVE\"", s[11]);
            Assert.Contains("localScale=(0.6, 0.6, 1)", s[12]);
            // the highlight leaves EYES for MOUTHS, overshoots and settles there in about 0.35 s
            float eyes = X(s[5]), mouths = X(s[6]);
            Assert.Equal(eyes, X(s[13]));
            Assert.InRange(X(s[14]), eyes + 0.1f, mouths - 0.1f);
            Assert.True(X(s[15]) > mouths + 0.05f);
            Assert.Equal(mouths, X(s[16]));
        }

        [Fact]
        public void TheGridShowsItsVisibleRowsAndPagesByWheelAndKeys()
        {
            string root = Example.NewRoot();
            File.WriteAllText(Path.Combine(root, "prefs.txt"), "Screenmanager Resolution Width\t1280\nScreenmanager Resolution Height\t720\n");
            const string thumb = "show Customizations.ScrollTrack/Thumb\n";
            string o = Example.Run(root, "editor\nwait 0.8\nshow Items/Eyes 1\nshow Items/Eyes 108\nshow Items/Eyes 109\n" + thumb
                + "point Items\nscroll -1\nshow Items/Eyes 1\nshow Items/Eyes 19\nshow Items/Eyes 126\nshow Items/Eyes 127\n" + thumb + "scroll 1\n" + thumb
                + string.Concat(Enumerable.Repeat("key DownArrow\n", 16)) + "show Items/Eyes 1\nshow Items/Eyes 112\n" + thumb
                + "click Mouths\nclick Eyes\nshow Items/Eyes 109\nshow CharacterCreator 1\nquit\n");
            Assert.Contains("screen 1280 x 720 units, 18 columns", o);
            string[] s = Shows(o);
            bool[] a = Active(s);
            // six rows of eighteen out of 150 eyes
            Assert.True(a[0] && a[1] && !a[2]);
            Assert.Equal(0f, Y(s[3]));
            Assert.InRange(N(s[3], @"sizeDelta=\(4, ([\d.]+)\)"), 185f, 186f);
            // one notch down: one row on, the next row up in the first row's place, the thumb a ninth down
            Assert.True(!a[4] && a[5] && a[6] && !a[7]);
            Assert.Equal(X(s[0]), X(s[5]));
            Assert.InRange(Y(s[8]), -31f, -30.8f);
            Assert.Equal(0f, Y(s[9]));
            // the arrow keys select eye 112 in the seventh row: the window pages down to it
            Assert.True(!a[10] && a[11]);
            Assert.InRange(Y(s[12]), -31f, -30.8f);
            // back on the eyes from the mouths: the kept tiles, from the top
            Assert.False(a[13]);
            Assert.Contains("x=0 y=16 ", s[14]);
            Assert.Contains("built=158 ", s[14]);
        }

        [Fact]
        public void SavedFaceSquaresShowTheFacesAndSwitchToOne()
        {
            string dots = string.Concat(Enumerable.Range(1, 8).Select(i => "show Saved Face " + i + "/SelectedDot\n"));
            const string state = "show CharacterCreator 1\nshow CharacterCreator 1/Faces/PlayerScaler/PutItemsUnderHere\nshow Managers\n";
            string o = Example.Run(Example.NewRoot(), "editor\nwait 1\nshow Customizations.SavedFaces\nshow Mini Face/PutItemsUnderHere\n" + dots
                + "click BIGGER\nclick Mouths\nshow Managers\nclick Saved Face 3\n" + state + "show Items/Mouth 1\nshow Portraits/Portrait 1\n"
                + "show Portraits/Portrait 3\n" + dots + "wait 0.6\nclick Saved Face 3\n" + state + "show Items/Mouth 1\nclick Saved Face 1\n"
                + "show CharacterCreator 1/Faces/PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)\nquit\n");
            string[] s = Shows(o);
            Assert.Contains("children=[" + string.Join(", ", Enumerable.Range(1, 8).Select(i => "Saved Face " + i)) + "]", s[0]);
            // each square draws its saved face: face i wears eyes, mouth and detail i and detail i + 3
            for (int i = 1; i <= 8; i++)
                Assert.Matches("Saved Face " + i + "/Mini Face/PutItemsUnderHere world=[^\n]* children=\\[Eyes " + i + "\\(Clone\\), Mouth " + i
                    + "\\(Clone\\), Detail " + i + "\\(Clone\\), Detail " + ((i + 2) % 10 + 1) + "\\(Clone\\)\\]", s[1]);
            Assert.Equal(Enumerable.Range(0, 8).Select(i => i == 0), Active(s[2..10]));
            // a click on the third square: portraits, big face, the open section (popping in) and the dot follow, with a click
            int clicks = (int)N(s[10], @"ButtonClicks=(\d+)");
            Assert.Contains("portraitID=2 ", s[11]);
            Assert.Contains("children=[Eyes 3(Clone), Mouth 3(Clone), Detail 3(Clone), Detail 6(Clone)]", s[12]);
            Assert.Contains("ButtonClicks=" + (clicks + 1) + " ", s[13]);
            Assert.Contains("localScale=(0, 0, 0)", s[14]);
            Assert.Contains("locked=False playerId=-1", s[15]);
            Assert.Contains("locked=True playerId=-1", s[16]);
            Assert.Equal(Enumerable.Range(0, 8).Select(i => i == 2), Active(s[17..25]));
            // the third again: nothing changes, the section is not reopened
            Assert.Equal(string.Join("\n", s[11..14]), string.Join("\n", s[25..28]));
            Assert.Contains("localScale=(1, 1, 1)", s[28]);
            // back on the first face, its eyes keep their size tweak
            Assert.Contains("scale=(1.05, 1.05, 1.05)", s[29]);
        }
    }
}
