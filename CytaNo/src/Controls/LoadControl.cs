/*
 * A Windows Forms control subclass that adds nothing to its base.
 */
namespace CytaNo.Controls
{
    public class LoadControl: System.Windows.Forms.Control
    {
        public LoadControl() : base()
        {

        }
    }
}
