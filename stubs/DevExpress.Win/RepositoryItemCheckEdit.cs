// Stand-in for DevExpress XtraEditors.Repository, which no registry serves here: the settings of a grid column's check editor.
using System;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
        public object Tag { get; set; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public event EventHandler CheckedChanged;

        internal void RaiseCheckedChanged(object editor, EventArgs e) => CheckedChanged?.Invoke(editor, e);
    }
}
