// Stand-in for the commercial DevExpress.XtraEditors library, which no registry here serves:
// only the two controls that TestConnection uses, built on Windows Forms.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A push button with an image and a text.
    /// </summary>
    public class SimpleButton : Button
    {
    }

    /// <summary>
    /// A captioned group box.
    /// </summary>
    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
