/*
 * Defines the registry key paths for this installer, each nested under the previous one: base, app
 * root, then Common and Window subkeys. Every path ends in a backslash, so a name can be appended
 * directly. The view model appends its feature name to the Window path.
 */
using CytaNo.Function;

namespace AutoUpdateInstaller.Function
{
    internal class RegistryHelper : RegistryHelperBase
    {
        public readonly string AppNamePath = @"\" + @"ZallaRix" + @"\" + "AutoUpdateInstaller" + @"\";
        public override string RegistryBasePath { get { return @"software" + @"\" + @"ZallaRix" + @"\" + "AutoUpdateInstaller" + @"\"; } }
        public override string RegistryAppRootPath { get { return RegistryBasePath + "JalbetorAI" + @"\"; } }
        public override string RegistryCommonPath { get { return RegistryAppRootPath + "Common" + @"\"; } }
        public override string RegistryWindowPath { get { return RegistryAppRootPath + "Window" + @"\"; } }

    }
}
