/*
 * Checks program start and close, and the window's language switch. A started Rig must have an
 * active camera, have sent ini and read the star within 15 pixels of centre. Closing must show no
 * box, send bye and save a changed LineWidth to the settings file.
 */
using System.IO;
using Xunit;

namespace StarTrek.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartReadsTheStarAndClosingSavesTheSettings()
        {
            using (var rig = new Rig())
            {
                Assert.True(rig.Form.Camera.isActive);
                Assert.Contains(rig.Commands, c => c.c == "ini");
                point o = rig.Offset();
                Assert.InRange(o.x, -15, 15);
                Assert.InRange(o.y, -15, 15);
                rig.UI(() => rig.Form.S.current.LineWidth = 17);
                Assert.Empty(rig.Close());
                Assert.Contains(rig.Commands, c => c.c == "bye");
                Assert.Equal(17, new Setting(Path.Combine(rig.Dir, main.settingfile)).current.LineWidth);
            }
        }

        [Fact]
        public void EnglishSwitchesTheWindowTexts()
        {
            foreach (bool english in new[] { false, true })
            {
                // The settings path does not exist, and english is set before main is built, so
                // the constructor picks the button texts for that language.
                var s = new Setting(Path.Combine(Path.GetTempPath(), "none.xml"));
                s.current.english = english;
                using (var m = new main(s))
                {
                    Assert.Equal(english ? "Auto guide" : "自動ガイド", m.Lock_ON.Text);
                    Assert.Equal(english ? "Calibration" : "ｷｬﾘﾌﾞﾚｰｼｮﾝ", m.Leanning.Text);
                    Assert.Equal(english ? "<" : "←", m.West.Text);
                }
            }
        }
    }
}
