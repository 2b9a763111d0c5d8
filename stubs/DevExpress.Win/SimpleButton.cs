// Stand-in for DevExpress XtraEditors, which no registry serves here: SimpleButton is a Windows Forms Button.
namespace DevExpress.XtraEditors
{
    public class SimpleButton : System.Windows.Forms.Button
    {
    }
}
