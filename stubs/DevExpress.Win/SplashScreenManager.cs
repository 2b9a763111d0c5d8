// Stand-in for DevExpress XtraSplashScreen, which no registry serves here: shows a plain non-modal wait form with a description.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    public class SplashScreenManager
    {
        private Form waitForm;
        private readonly Label description = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public bool IsSplashFormVisible => waitForm != null && waitForm.Visible;

        public void ShowWaitForm()
        {
            if (IsSplashFormVisible)
                return;
            waitForm = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(320, 80),
                ControlBox = false,
                ShowInTaskbar = false,
                TopMost = true
            };
            waitForm.Controls.Add(description);
            // The form is shown on the calling thread and is not modal, unlike DevExpress, which
            // runs its wait form on a separate thread.
            waitForm.Show();
            waitForm.Refresh();
        }

        public void CloseWaitForm()
        {
            if (waitForm == null)
                return;
            waitForm.Controls.Remove(description);
            waitForm.Close();
            waitForm.Dispose();
            waitForm = null;
        }

        public void SetWaitFormDescription(string value)
        {
            description.Text = value;
            waitForm?.Refresh();
        }
    }
}
