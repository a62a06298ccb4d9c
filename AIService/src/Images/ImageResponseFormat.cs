/*
 * Holds the format in which the image will be returned, as a fixed set of string values. Each
 * static property builds a new instance through the private constructor, and ToString or the
 * implicit conversion gives the raw string. The nested converter reads and writes that bare string
 * in JSON.
 */
using System;
using Newtonsoft.Json;

namespace AIService.Images
{
	/// <summary>
	/// Defines the format in which the image will be returned.
	/// </summary>
	public class ImageResponseFormat
	{
		string Value { get; set; }

		static public ImageResponseFormat Url
		{
			get
			{
				return new ImageResponseFormat("url");
			}
		}

		/// <summary>
		/// The b64_json value matches the JSON field that ImageResult maps to Base64Data.
		/// </summary>
		static public ImageResponseFormat B64_json
		{
			get
			{
				return new ImageResponseFormat("b64_json");
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="aValue"></param>
		private ImageResponseFormat(string aValue)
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
		static public implicit operator string(ImageResponseFormat aValue)
		{
			// A null instance converts to a null string.
			return aValue?.ToString();
		}

		internal class ImageResponseJsonConverter : JsonConverter<ImageResponseFormat>
		{
			public override ImageResponseFormat ReadJson(JsonReader aReader, Type aObjectType, ImageResponseFormat aExistingValue, bool aHasExistingValue, JsonSerializer aSerializer)
			{
				return new ImageResponseFormat((string)aReader.Value);
			}

			public override void WriteJson(JsonWriter aWriter, ImageResponseFormat aValue, JsonSerializer aSerializer)
			{
				aWriter.WriteValue(aValue.ToString());
			}
		}
	}
}
