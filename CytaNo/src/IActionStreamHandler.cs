/*
 * Handler contract: HandleResult takes result JSON text; DoCancel returns a bool.
 */
namespace CytaNo
{
	public interface IActionStreamHandler
	{
		void HandleResult(string aResultJSON);

		bool DoCancel();
	}
}
