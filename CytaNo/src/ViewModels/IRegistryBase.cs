/*
 * Declares a config path property plus calls that set it, initialize config and save config.
 */
namespace CytaNo.ViewModels
{
	public interface IRegistryBase
	{
		string RegConfigPath { get; set; }

		void SetRegConfigPath();

		void InitializeConfig();

		void SaveConfig();
	}
}
