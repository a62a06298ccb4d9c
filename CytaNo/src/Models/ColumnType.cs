/*
 * Names the three kinds of column: check box, text and combo box.
 */
namespace CytaNo.Models
{
	public enum ColumnType
	{
		CheckBox,
		Text,
		ComboBox
	}
}
