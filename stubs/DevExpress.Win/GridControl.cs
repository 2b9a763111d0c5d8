// Stand-in for DevExpress XtraGrid, which no registry serves here: a control that holds the rows (DataSource) and the view over them.
namespace DevExpress.XtraGrid
{
    public class GridControl : System.Windows.Forms.Control
    {
        private Views.Grid.GridView mainView;

        public object DataSource { get; set; }

        public Views.Grid.GridView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                value.GridControl = this;
            }
        }
    }
}
