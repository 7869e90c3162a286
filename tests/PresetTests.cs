/*
 * Checks that face tweaks (size, turn and flip) are stored with the face preset and follow the
 * face wherever the editor copies it. The first two tests run the example program. One saves
 * tweaks, reloads them, resets them and then feeds in a damaged saved entry. The other drags a
 * turned part across the middle to see it mirrored while keeping its turn. The third test runs in
 * process: it applies the plug-in's Harmony patch classes, sets tweaks through FaceStore and
 * FaceApply, and follows them through the small preview copy, saving and face creation.
 */
using System.IO;
using System.Text.RegularExpressions;
using Customizations;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PresetTests
    {
        /// <summary>
        /// Shown before the wait so the eyes are printed as loaded from the saved preset.
        /// </summary>
        private const string Eyes = "show PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)\n";

        [Fact]
        public void TweaksAreSavedAndLoadedWithTheFacePreset()
        {
            string root = Example.NewRoot();
            // DONE is the button the restyle labels SAVE
            string o = Example.Run(root, "editor\nwait 1\nclick BIGGER\nclick TURN LEFT\nclick FLIP\nclick DONE\nprefs\nquit\n");
            // BIGGER, TURN LEFT and FLIP appear in the saved entry as 1.05,5,1,0, matching the
            // 1.05 scale, the 5 degree turn and the flipX that the second run sees.
            Assert.Contains("Customizations.Face-0\t2|1.05,5,1,0|1,0,0,1|1,0,0,2|1,0,0,3|~,~,~,~,~,~,~,~\n", o);

            // The second run shows the loaded eyes in both the editor face and the saved-face
            // square, then resets the face and saves.
            o = Example.Run(root, "editor\n" + Eyes + "wait 1\nshow Mini Face/PutItemsUnderHere/Eyes 1(Clone)\nclick RESET FACE\nclick DONE\nprefs\nquit\n");
            Assert.Equal(2, Regex.Matches(o, @"Eyes 1\(Clone\).*\n.* localScale=\(1.05, 1.05, 1.05\) localEulerAngles=\(0, 0, 5\)").Count);   // and its saved-face square
            Assert.Contains("flipX=True", o);
            // Once the face is back to its defaults, the prefs dump after it holds no face entry.
            Assert.DoesNotContain("Customizations.Face-", o.Substring(o.IndexOf("> prefs")));

            // Appends an entry with a non-numeric turn and too few parts; loading it must fall
            // back to the default scale and turn without logging a tweak message, an error or an
            // exception.
            File.AppendAllText(Path.Combine(root, "prefs.txt"), "Customizations.Face-0\t2|1.5,x|1|1|1|~\n");
            o = Example.Run(root, "editor\n" + Eyes + "quit\n");
            Assert.Contains("localScale=(1, 1, 1) localEulerAngles=(0, 0, 0)", o);
            Assert.DoesNotContain("FaceTweak", o);
            Assert.DoesNotContain("rror", o);
            Assert.DoesNotContain("xception", o);
        }

        [Fact]
        public void AMirroredPartKeepsTheTurnAfterItsOwnUpdate()
        {
            const string part = "PlayerScaler/PutItemsUnderHere/Detail 4(Clone)";
            // Two TURN LEFT clicks give 10 degrees (5 per click), then the drag moves the part 150
            // to the left, across the middle.
            string o = Example.Run(Example.NewRoot(), "editor\nwait 1\nclick Details 2\nclick TURN LEFT\nclick TURN LEFT\nwait 0.2\nshow " + part +
                "\npoint " + part + "\ndown\npoint " + part + " -150 0\nup\nwait 0.2\nshow " + part + "\nquit\n");
            Assert.Contains("CharacterItemMirror", o);
            Assert.Contains("localScale=(1, 1, 1) localEulerAngles=(0, 0, 10)", o);
            // Mirroring negates the x scale and turns the part to 360 minus 10, and this turn
            // still holds after the mirror's own update.
            Assert.Contains("localScale=(-1, 1, 1) localEulerAngles=(0, 0, 350)", o);   // mirrored left of the middle
        }

        // In-process, the game's editor without the plug-in's restyle (which hides the small copy).
        [Fact]
        public void SmallCopiesCopiedAndCreatedFacesTakeTheTweaks()
        {
            var harmony = new Harmony("tests.presets");
            // Each type is a Harmony patch class, and CreateClassProcessor(t).Patch() applies the
            // patches it declares.
            foreach (var t in new[] { typeof(PlayerFace_SaveFace), typeof(PlayerFace_CopyFace), typeof(PlayerFace_CreateFace),
                typeof(Equipper_EquipFace), typeof(Equipper_Equip), typeof(CopyChildren_DoUpdate) })
                harmony.CreateClassProcessor(t).Patch();
            GameWorld.Boot();
            GameWorld.OpenEditor(0);
            var h = CharacterCreatorHandler.instance;
            var c = h.transform.GetChild(0).GetComponent<CharacterCreator>();
            const string tweaks = "2|1.5,20,1,3|1,0,0,0|1,0,0,1|1,0,0,2|~,~,~,~,~,~,~,~";
            StandIn.Frame(1f / 60f);
            FaceStore.Set(c.currentPlayerFace, FaceExtras.Parse(tweaks));
            FaceApply.ApplyAll(c.GetComponentInChildren<CharacterCreatorItemEquipper>(), FaceStore.Get(c.currentPlayerFace));   // as the face buttons do

            Transform big = c.transform.Find("Faces/PlayerScaler/PutItemsUnderHere/Eyes 1(Clone)");
            Transform small = c.transform.Find("Faces/PlayerScaler_Small/PutItemsUnderHere/Eyes 1(Clone)");
            // The small copy under PlayerScaler_Small must show the same scale, turn, draw order
            // and flip as the big one.
            Assert.True(small.gameObject.activeInHierarchy);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), small.localScale);
            Assert.Equal(big.localRotation, small.localRotation);
            // Compared to three decimal places because the euler angle is read back from the
            // rotation.
            Assert.Equal(20f, small.localEulerAngles.z, 3);
            var (b, s) = (big.GetComponent<SpriteRenderer>(), small.GetComponent<SpriteRenderer>());
            Assert.Equal((b.sortingOrder, true), (s.sortingOrder, s.flipX));

            c.Finish();   // SAVE: the preset saved, the player given a copy of it
            PlayerFace f = h.playerFaces[0], selected = h.selectedPlayerFaces[0];
            // The face given to the player carries the same tweak text, but in a separate object
            // from the preset's.
            Assert.Equal(tweaks, FaceStore.Get(selected).Serialize());
            Assert.NotSame(FaceStore.Get(f), FaceStore.Get(selected));
            // A face created from the same ids and offsets as the saved preset gets its tweaks,
            // while one with eye id 9 gets none.
            PlayerFace made = PlayerFace.CreateFace(f.eyeID, f.eyeOffset, f.mouthID, f.mouthOffset, f.detailID, f.detailOffset, f.detail2ID, f.detail2Offset);
            Assert.Equal(tweaks, FaceStore.Get(made).Serialize());
            Assert.Null(FaceStore.Get(PlayerFace.CreateFace(9, f.eyeOffset, f.mouthID, f.mouthOffset, f.detailID, f.detailOffset, f.detail2ID, f.detail2Offset)));
        }
    }
}
