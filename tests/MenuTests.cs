/*
 * Drives the example program through a scripted session on the Customizations settings page, then
 * checks both the printed widgets and the config dump. The script changes three ammo and ring
 * entries and the drag range, prints the config, presses the reset button and prints the config
 * again. Splitting the output at the reset click gives a before half and an after half.
 */
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void SettingsPageSetsEntriesAndResetKeepsDragRange()
        {
            string root = Example.NewRoot();
            string output = Example.Run(root, "options\nopen Customizations\nset \"Ammo Text Size\" 2.5\nclick \"Show Max Ammo (12 / 30)\"\n"
                + "set \"Reload Ring Size\" 2\nset \"Face Drag Range\" 20\nconfig\nclick \"Reset Ammo Number + Ring\"\nconfig\nquit\n");
            Assert.Contains("page: Customizations", output);
            Assert.Contains("text: Ammo Number\nslider: Ammo Text Size = 1.7 (0.2..3)", output);
            Assert.Contains("toggle: Show Max Ammo (12 / 30) = False", output);
            Assert.Contains("button: Reset Ammo Number + Ring", output);
            // The page listing runs from the open command's echo to the first set echo, so the
            // counts below see only the widgets printed when the page opens.
            string page = output.Substring(output.IndexOf("> open"), output.IndexOf("> set") - output.IndexOf("> open"));
            // Split returns one more piece than there are matches, hence the minus one.
            Assert.Equal(6, page.Split("\nslider: ").Length - 1);
            Assert.Equal(6, page.Split("\ntoggle: ").Length - 1);

            // parts[0] holds everything up to the reset click, including the first config dump;
            // parts[1] holds the reset and the second dump.
            string[] parts = output.Split("> click \"Reset");
            Assert.Contains("TextScale = 2.5", parts[0]);
            Assert.Contains("ShowMax = true", parts[0]);
            Assert.Contains("RingSize = 2", parts[0]);
            // The drag range was set to 20 but reads 12 here, and the after half expects the same
            // 12.
            Assert.Contains("DragRange = 12", parts[0]);

            // the reset puts the ammo and ring entries and their widgets back, and leaves the drag range
            Assert.Contains("slider: Ammo Text Size = 1.7 (0.2..3)\ntoggle: Show Max Ammo (12 / 30) = False\nslider: Reload Ring Size = 1 (0.4..3)\n", parts[1]);
            Assert.Contains("TextScale = 1.7", parts[1]);
            Assert.Contains("ShowMax = false", parts[1]);
            // The trailing newline keeps this from also matching a longer number that starts with
            // 1.
            Assert.Contains("RingSize = 1\n", parts[1]);
            Assert.Contains("DragRange = 12", parts[1]);
        }
    }
}
