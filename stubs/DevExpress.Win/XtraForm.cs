// Stand-in for DevExpress XtraEditors, which no registry serves here: XtraForm is a Windows Forms Form.
namespace DevExpress.XtraEditors
{
    public class XtraForm : System.Windows.Forms.Form
    {
    }
}
