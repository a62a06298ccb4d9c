/*
 * Supplies the application's style object and adds nothing to the inherited base.
 */
using CytaNo;

namespace AutoUpdateInstaller
{
    internal class AppStyle : AppStyleBase
    {
        public AppStyle()
        {
        }
    }
}
