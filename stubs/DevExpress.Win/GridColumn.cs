// Stand-in for DevExpress XtraGrid, which no registry serves here: a grid column bound to a field of the rows.
using System;
using System.Collections.Generic;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string FieldName { get; set; }

        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        public RepositoryItem ColumnEdit { get; set; }

        internal Views.Grid.GridView View { get; set; }

        /// <summary>The type of the field's value in the first row; object when unknown.</summary>
        public Type ColumnType =>
            View?.GetRow(0) is IDictionary<string, object> row && row.TryGetValue(FieldName, out var value) && value != null
                ? value.GetType()
                : typeof(object);
    }

    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
    }
}
