/*
 * Holds the image quality setting as a fixed set of string values. Each static property builds a
 * new instance through the private constructor, and ToString or the implicit string conversion
 * hands back the raw value. The nested Newtonsoft converter writes that same bare string to JSON
 * and reads it back.
 */
using System;
using Newtonsoft.Json;

namespace AIService.Images
{
	public class ImageQuality
	{
		string Value { get; set; }

		/// <summary>
		/// Each access returns a new instance and Equals is not overridden, so two Standard values
		/// are different references; compare their strings instead.
		/// </summary>
		static public ImageQuality Standard
		{
			get
			{
				return new ImageQuality("standard");
			}
		}

		/// <summary>
		/// HD quality creates images with finer details and greater consistency across the image.
		/// </summary>
		static public ImageQuality HighDefinition
		{
			get
			{
				return new ImageQuality("hd");
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="aValue"></param>
		private ImageQuality(string aValue)
		{
			Value = aValue;
		}
		/// <summary>
		/// Get the value
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Value;
		}
		/// <summary>
		/// 隐式转换
		/// </summary>
		/// <param name="aValue"></param>
		/// <returns></returns>
		static public implicit operator string(ImageQuality aValue)
		{
			// A null instance converts to a null string instead of throwing.
			return aValue?.ToString();
		}

		internal class ImageQualityJsonConverter : JsonConverter<ImageQuality>
		{
			public override ImageQuality ReadJson(JsonReader aReader, Type aObjectType, ImageQuality aExistingValue, bool aHasExistingValue, JsonSerializer aSerializer)
			{
				return new ImageQuality((string)aReader.Value);
			}

			public override void WriteJson(JsonWriter aWriter, ImageQuality aValue, JsonSerializer aSerializer)
			{
				aWriter.WriteValue(aValue.ToString());
			}
		}
	}
}
