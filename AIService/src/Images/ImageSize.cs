/*
 * Holds the size of the generated image as a fixed string value, in the same form as ImageQuality:
 * each static property builds a new instance and the nested converter writes the bare string.
 */
using System;
using Newtonsoft.Json;

namespace AIService.Images
{
	public class ImageSize
	{
		string Value { get; set; }

		static public ImageSize _1024
		{
			get
			{
				return new ImageSize("1024x1024");
			}
		}

		private ImageSize(string aValue)
		{
			Value = aValue;
		}

		public override string ToString()
		{
			return Value;
		}

		internal class ImageSizeJsonConverter : JsonConverter<ImageSize>
		{
			public override ImageSize ReadJson(JsonReader aReader, Type aObjectType, ImageSize aExistingValue, bool aHasExistingValue, JsonSerializer aSerializer)
			{
				return new ImageSize((string)aReader.Value);
			}

			public override void WriteJson(JsonWriter aWriter, ImageSize aValue, JsonSerializer aSerializer)
			{
				aWriter.WriteValue(aValue.ToString());
			}
		}
	}
}
