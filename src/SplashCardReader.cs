/*
 * A small tool-window dialog that holds a system sign, a unique ID and a user number as plain
 * properties and shows one button; that button's DialogResult is Cancel, so pressing it ends a
 * modal ShowDialog call with DialogResult.Cancel.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.Windows.Forms;
using Login;

namespace K3Daten
{
    public class SplashCardReader : DevExpress.XtraEditors.XtraForm
    {
        private string _systemSign;
        private string _unique;
        private int _userNO;
        private SimpleButton btnCancel;
        private System.ComponentModel.IContainer components = null;


        public SplashCardReader()
        {
            InitializeComponent();
            this.LocalizeNow();
        }

        public void loadForm()
        {
         

        }

		#region accessors

		public string SystemSign
		{
			get { return this._systemSign; }
			set { this._systemSign = value; }
		}
		public string UniqueID
		{
			get { return this._unique; }
			set { this._unique = value; }
		}
        public int UserNo
        {
            get { return this._userNO; }
            set { this._userNO = value; }
        }
		#endregion

        /// <summary>
        /// Releases the designer component container only on an explicit Dispose, not during
        /// finalization, and then lets the base form free its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(108, 104);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(117, 19);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Abbrechen";
            // 
            // SplashCardReader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(328, 146);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "SplashCardReader";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Legen Sie das Medium auf";
            this.ResumeLayout(false);
        }
		
	}
}
