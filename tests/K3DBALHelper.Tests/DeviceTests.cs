/*
 * Shows the card reader prompt as a modal dialog and lets a WinForms timer on the same thread act
 * as the user: once the form is visible it records the form text and clicks the "Abbrechen"
 * button, so ShowDialog returns Cancel.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using K3Daten;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class DeviceTests : DatabaseTest
    {
        public DeviceTests(TestEnvironment environment) : base(environment) { }

        [Fact]
        public void Card_reader_prompt_waits_until_its_cancel_button_is_pressed()
        {
            using (var reader = new SplashCardReader())
            using (var timer = new Timer { Interval = 50 })
            {
                string shownText = null;
                timer.Tick += (s, e) =>
                {
                    // Ticks before the dialog appears are ignored; the message loop of ShowDialog
                    // keeps the timer running.
                    if (!reader.Visible)
                        return;
                    timer.Stop();
                    shownText = reader.Text;
                    reader.Controls.OfType<SimpleButton>().Single(b => b.Text == "Abbrechen").PerformClick();
                };
                timer.Start();
                reader.loadForm();

                Assert.Equal(DialogResult.Cancel, reader.ShowDialog());
                Assert.Equal("Legen Sie das Medium auf", shownText);
            }
        }
    }
}
