/*
 * Supplies the registry key paths the shared base helper reads. Each path is built by appending a
 * subkey to the path above it: base path, then JalbetorAI, then Common or Window.
 */
namespace ZenveRo.Function
{
    internal class RegistryHelper : CytaNo.Function.RegistryHelperBase
    {
        public readonly string AppNamePath = "\\ZallaRix\\Jalbetor for Outlook\\";
        public RegistryHelper()
        {
        }
        public override string RegistryBasePath
        {
            get
            {
                return @"software\ZallaRix\Jalbetor for Outlook\";
            }
        }
        public override string RegistryAppRootPath { get { return $@"{RegistryBasePath}JalbetorAI\"; } }
        public override string RegistryCommonPath { get { return $@"{RegistryAppRootPath}Common\"; } }
        public override string RegistryWindowPath { get { return $@"{RegistryAppRootPath}Window\"; } }
        /// <summary>
        /// Unlike its siblings, this path hangs off the base path rather than the app root and has
        /// no trailing backslash.
        /// </summary>
        public override string RegistryJalbetorConfig { get { return $@"{RegistryBasePath}OutlookToolsConfig"; } }
    }
}
