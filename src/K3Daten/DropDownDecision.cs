using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace K3Daten
{
    /// <summary>
    /// A small dialog that lets the user pick one entry of comboList; OK leaves the pick in
    /// selectedValue.
    /// </summary>
    public class DropDownDecision : Form
    {
        private readonly ComboBox cboAuswahl = new ComboBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public List<string> comboList { get; set; } = new List<string>();
        public string selectedValue { get; set; }

        public DropDownDecision()
        {
            Text = "Auswahl";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(320, 80);

            cboAuswahl.DropDownStyle = ComboBoxStyle.DropDownList;
            cboAuswahl.SetBounds(12, 12, 296, 21);

            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(152, 45, 75, 23);
            btnOK.Click += btnOK_Click;

            btnCancel.Text = "Abbrechen";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(233, 45, 75, 23);

            Controls.Add(cboAuswahl);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Fills the drop-down with the entries of comboList.
        /// </summary>
        public void loadForm()
        {
            cboAuswahl.Items.Clear();
            foreach (string eintrag in comboList)
                cboAuswahl.Items.Add(eintrag);
        }

        /// <summary>
        /// Preselects the given entry; an unknown value leaves the selection empty.
        /// </summary>
        public void selectSelectedValue(string value)
        {
            cboAuswahl.SelectedIndex = cboAuswahl.Items.IndexOf(value);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            selectedValue = cboAuswahl.SelectedItem as string;
        }
    }
}
