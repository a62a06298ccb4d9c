/*
 * Declares an empty model whose only member is a parameterless constructor.
 */
namespace CytaNo.Models
{
    public class AppModel
    {
        public AppModel()
        {
        }
    }
}
