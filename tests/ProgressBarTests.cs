/*
 * Checks how the EvbeRen bar clamps Minimum, Maximum, Value and Step, that it paints in normal and
 * marquee styles, and that Dispose stops its frame timer. The checks run in a separate Mono
 * process: RunAsProgram calls the private static ProgressBarOnAForm by name.
 */
using System.Drawing;
using System.Windows.Forms;
using TorteTec;
using Xunit;

namespace Tests
{
    public class ProgressBarTests
    {
        [Fact]
        public void ProgressBarClampsPaintsInBothStylesAndStopsItsTimersOnDispose()
        {
            TestSupport.RunAsProgram(typeof(ProgressBarTests), "ProgressBarOnAForm");
        }

        private static void ProgressBarOnAForm()
        {
            using (Form form = new Form())
            {
                EvbeRen bar = new EvbeRen();
                bar.Size = new Size(200, 18);
                form.Controls.Add(bar);
                form.Show();

                // Traced: Minimum -5 is raised to 0; Value 80 is cut to the Maximum of 50;
                // lowering Maximum to 40 pulls Value down to 40; 10 plus a Step of 7 gives 17;
                // raising Minimum to 20 lifts Value to 20.
                bar.Maximum = 50;
                bar.Minimum = -5;
                Assert.Equal(0, bar.Minimum);
                bar.Value = 80;
                Assert.Equal(50, bar.Value);
                bar.Maximum = 40;
                Assert.Equal(40, bar.Value);
                bar.Value = 10;
                bar.Step = 7;
                bar.PerformStep();
                Assert.Equal(17, bar.Value);
                bar.Minimum = 20;
                Assert.Equal(20, bar.Value);

                using (Bitmap image = new Bitmap(200, 18))
                {
                    bar.DrawToBitmap(image, new Rectangle(0, 0, 200, 18));
                    bar.Style = EvbeRenStyle.Marquee;
                    // In marquee style, setting Value to 35 and stepping leave the reported value
                    // at 20, the last normal value.
                    bar.Value = 35;
                    bar.PerformStep();
                    Assert.Equal(20, bar.Value);
                    bar.DrawToBitmap(image, new Rectangle(0, 0, 200, 18));

                    // Back to normal, the marquee's slide position past Maximum is no value.
                    TestSupport.WaitUntil(() => { Application.DoEvents(); return bar.Value > bar.Maximum; }, "the marquee slides past Maximum");
                    bar.Style = EvbeRenStyle.Normal;
                    Assert.Equal(20, bar.Value);
                }
                // m_hFrameTimer is private and read by reflection, so renaming that field breaks
                // this test.
                Timer frameTimer = (Timer)typeof(EvbeRen).GetField("m_hFrameTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(bar);
                Assert.True(frameTimer.Enabled);
                bar.Dispose();
                Assert.False(frameTimer.Enabled);
            }
        }
    }
}
