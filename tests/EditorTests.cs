/*
 * Drives the face editor through scripted clicks, holds, mouse points, scrolls and drags, then
 * checks the printed state with regular expressions. All collects one captured group from every
 * match in output order, so the order of show commands in a script decides which index holds which
 * reading. Dragged measures how far the eyes part sits from its parent's origin, and the drag test
 * edits the config between two runs in one root to check that the range is read from it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Returns capture group 1 of every match, in the order the matches appear in the output.
        /// </summary>
        private static string[] All(string output, string pattern) =>
            Regex.Matches(output, pattern).Select(m => m.Groups[1].Value).ToArray();

        private static float N(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        [Fact]
        public void FaceButtonsUnderDoneEditTheSelectedPart()
        {
            // The trailing empty string gives the script a final newline after quit.
            string o = Example.Run(Example.NewRoot(), string.Join("\n",
                "editor", "wait 1", "show Customizations.FaceButtons", "show Customizations Selector/Text",
                "point DONE", "point Customizations Heading", "point RESET COLORS",
                "click BIGGER", "show Customizations Heading/Text", "show PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)",
                "hold BIGGER 1", "show Customizations Heading/Text", "hold BIGGER 2",
                "click TURN LEFT", "click FLIP", "click BRING FRONT", "show Customizations Heading/Text",
                "show PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)",
                "click TURN RIGHT", "click TURN RIGHT", "click SEND BACK", "show Customizations Heading/Text",
                "click RESET PART", "show Customizations Heading/Text",
                "point PlayerScaler/PutItemsUnderHere", "scroll 2", "key LeftShift down", "scroll 1", "key LeftShift up",
                "point PlayerScaler/PutItemsUnderHere 300 0", "scroll 3", "show Customizations Heading/Text",
                "click >", "click >", "click >", "click <", "show Customizations Selector/Text",
                "click Mouths", "show Customizations Selector/Text",
                "click Details", "wait 1", "click Body 1", "wait 0.3", "click BIGGER", "show Customizations Heading/Text",
                "show Customizations BIGGER", "show PlayerScaler/PutItemsUnderHere/Body 1(Clone)", "quit", ""));

            Assert.Contains("/Canvas/Toggler/Customizations.FaceButtons world=", o);
            // The greedy .* runs to the last ] on the FaceButtons line, so the whole children list
            // is captured, and the 14 named buttons plus 8 setting entries are all looked for in
            // it.
            string kids = Regex.Match(o, @"FaceButtons world=.*children=\[(.*)\]").Groups[1].Value;
            foreach (string b in new[] { "Heading", "Arrow", "Selector", "SMALLER", "BIGGER", "TURN LEFT", "TURN RIGHT", "SEND BACK",
                "BRING FRONT", "FLIP", "CENTER", "RESET PART", "RESET FACE", "RESET COLORS" })
                Assert.Contains("Customizations " + b, kids);
            Assert.Equal(8, Regex.Matches(kids, "Customizations setting").Count);
            // DONE above the group, the group's top and bottom on the screen
            var mouse = Regex.Matches(o, @"mouse \(([\d.]+), ([\d.]+), 0\)").Select(m => (x: N(m.Groups[1].Value), y: N(m.Groups[2].Value))).ToArray();
            Assert.True(mouse[0].y > mouse[1].y && mouse[1].y > mouse[2].y && mouse[2].y > 0f && mouse[1].y < 1080f);
            Assert.All(mouse.Take(3), p => Assert.InRange(p.x, 0f, 1920f));

            // Traced through the script: one BIGGER click gives 1.05x; after the longer hold, TURN
            // LEFT, FLIP and BRING FRONT it reads 3.00x 5° layer 2; two TURN RIGHT and SEND BACK
            // give -5° and layer 1; RESET PART returns 1.00x 0°; then two wheel steps near the
            // face add 0.10 and the shifted step turns it -5°.
            string[] face = All(o, "text=\"FACE  ([^\"]*)\"");
            Assert.Equal("1.05x  0°  LAYER 1/4", face[0]);
            Assert.Matches(@"^(1\.8[56]|1\.9[58]|2\.0[78])x", face[1]);           // about 14 more
            Assert.Equal("3.00x  5°  LAYER 2/4  FLIPPED", face[2]);
            Assert.Equal("3.00x  -5°  LAYER 1/4  FLIPPED", face[3]);
            Assert.Equal("1.00x  0°  LAYER 1/4", face[4]);
            Assert.Equal("1.10x  -5°  LAYER 1/4", face[5]);              // the wheel far from the face did nothing
            Assert.Equal("BODY SHAPE - LEFT AS IS", face[6]);
            // Captures the x of the eyes' scale from the two shows of that part: after the first
            // BIGGER click, and after the long hold that reached 3.
            string[] eyes = All(o, @"Eyes 1\(Clone\) world=\S+ \S+ \S+ scale=\(([\d.]+)");
            Assert.Equal(new[] { "1.05", "3" }, eyes);
            Assert.Matches("flipX=True[^\n]* sortingOrder=4 ", o);
            // The selector starts on EYES, reads DETAIL 1 after three > and one <, and MOUTH once
            // the Mouths tab is clicked.
            Assert.Equal(new[] { "EYES", "DETAIL 1", "MOUTH" }, All(o, "TextMeshProUGUI: text=\"(EYES|MOUTH|DETAIL \\d)\""));
            // Printed by the show of BIGGER after Body 1 was chosen, when the heading says the
            // body shape is left as is.
            Assert.Contains("Button: interactable=False", o);
            Assert.Contains("Body 1(Clone) world=(-12.85, 12.24, 0) scale=(1, 1, 1)", o);
        }

        /// <summary>
        /// Finds the first Transform line under an Eyes 1(Clone) header, so with several shows it
        /// measures the first one, and returns the distance of its local x and y from the origin;
        /// for example (3, 4) gives 5.
        /// </summary>
        private static float Dragged(string o)
        {
            Match m = Regex.Match(o, @"Eyes 1\(Clone\).*\n\s*Transform: localPosition=\(([-\d.]+), ([-\d.]+)");
            float x = N(m.Groups[1].Value), y = N(m.Groups[2].Value);
            return (float)Math.Sqrt(x * x + y * y);
        }

        [Fact]
        public void DraggingAPartStopsAtTheDragRange()
        {
            string root = Example.NewRoot();
            // Presses on the face, moves 400 to the right and releases, so the measured distance
            // shows where the drag was stopped.
            const string drag = "editor\nwait 1\npoint PlayerScaler/PutItemsUnderHere\ndown\npoint PlayerScaler/PutItemsUnderHere 400 0\nup\n" +
                "show PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)\n";
            string o = Example.Run(root, drag + "click CENTER\nshow PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)\nclick DONE\nprefs\nquit\n");
            // 7 is the DragRange the first run writes, as the replace below relies on.
            Assert.InRange(Dragged(o), 6.99f, 7.01f);
            // After CENTER the eyes sit at x 0 with y unchanged near 0.47.
            Assert.Matches(@"Eyes 1\(Clone\)[^\n]*\n\s*Transform: localPosition=\(0, 0\.47", o);
            Assert.Contains("PlayerFace0\t0,0,-0.52", o);                // the centred x kept on the face

            string file = Path.Combine(root, "BepInEx", "config", "com.bravilin.rounds.customizations.cfg");
            // Replace needs the exact text "DragRange = 7"; if it is absent the file is rewritten
            // unchanged and the 12 check below fails.
            File.WriteAllText(file, File.ReadAllText(file).Replace("DragRange = 7", "DragRange = 12"));
            Assert.InRange(Dragged(Example.Run(root, drag + "quit\n")), 11.99f, 12.01f);
        }

        [Fact]
        public void ATabOpenedAgainShowsItsKeptTiles()
        {
            // Mouths is opened and then Eyes again, so everything shown is the state after
            // returning to the first tab.
            string o = Example.Run(Example.NewRoot(), "editor\nwait 1\nclick Mouths\nclick Eyes\nshow CharacterCreator 1\nshow Items\nshow Customizations.KeptTiles\nquit\n");
            Assert.Contains("sourceButton='ItemButton' built=158", o);
            Assert.Contains("Canvas/Items world=", o);
            // The Items list starts with ItemButton, then eye tiles from Eyes 1 to Eyes 150.
            Assert.Matches(@"Items world=.*children=\[ItemButton, Eyes 1, .*Eyes 150\]", o);
            // The eight mouth tiles from the visit to Mouths stay under KeptTiles, which is
            // inactive while Eyes is open.
            Assert.Matches(@"KeptTiles \(inactive\) world=.*children=\[Mouth 1, .*Mouth 8\]", o);
        }
    }
}
