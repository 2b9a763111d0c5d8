using System.Windows.Forms;
using K3Daten;

namespace Login
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Puts the texts of a form and of all its controls into the current language.
        /// </summary>
        public static void LocalizeNow(this Control control)
        {
            control.Text = control.Text.TranslateSingleText();
            foreach (Control child in control.Controls)
                child.LocalizeNow();
        }
    }
}
