/*
 * Names the features. The main view uses MainView's name as its feature key.
 */
namespace AutoUpdateInstaller.Function
{
    internal class RibbonHelper
    {
        public enum RibbonFeature
        {
            unSpecified = 0,
            MainView = 1,
        }
    }
}
