// Stand-in for DevExpress XtraEditors, which no registry serves here: a check box that raises CheckedChanged of the repository item in its Tag.
using System;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class CheckEdit : System.Windows.Forms.CheckBox
    {
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            (Tag as RepositoryItemCheckEdit)?.RaiseCheckedChanged(this, e);
        }
    }
}
