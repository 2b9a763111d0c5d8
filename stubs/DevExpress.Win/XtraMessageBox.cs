// Stand-in for DevExpress XtraEditors, which no registry serves here: XtraMessageBox shows the Windows Forms MessageBox.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// The dialog is the standard Windows one with no DevExpress skin, unlike the real
    /// XtraMessageBox.
    /// </summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);

        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);

        public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(owner, text, caption, buttons);
    }
}
