// Stand-in for DevExpress XtraGrid, which no registry serves here: the columns, the rows of the grid's DataSource and the selected rows.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView
    {
        private readonly List<int> selectedRows = new List<int>();

        public GridView()
        {
            Columns = new GridColumnCollection(this);
        }

        public GridControl GridControl { get; internal set; }

        public GridColumnCollection Columns { get; }

        public int SelectedRowsCount => selectedRows.Count;

        public int[] GetSelectedRows() => selectedRows.ToArray();

        /// <summary>The row at rowHandle of the grid's DataSource, or null.</summary>
        public object GetRow(int rowHandle) =>
            GridControl?.DataSource is IList rows && rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView view;

        internal GridColumnCollection(GridView view)
        {
            this.view = view;
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = view;
            base.InsertItem(index, item);
        }
    }
}
