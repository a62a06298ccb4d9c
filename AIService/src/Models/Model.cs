/*
 * A model as the models endpoint lists it: its id and the provider that owns it. Strings convert
 * to and from a Model (null stays null), so a model name can stand wherever a Model is expected.
 * Each static property builds a new instance whose OwnedBy is its provider's AIServerType name.
 */
using Newtonsoft.Json;

namespace AIService.Models
{
	public class Model
	{
		[JsonProperty("id")]
		public string ModelID { get; private set; }

		[JsonProperty("owned_by")]
		public string OwnedBy { get; set; }

		public Model(string id)
		{
			ModelID = id;
		}

		static public implicit operator string(Model aModel) => aModel?.ModelID;

		static public implicit operator Model(string aName) => aName == null ? null : new Model(aName);

		static Model Of(string aID, AIServerType aOwner) => new Model(aID) { OwnedBy = aOwner.ToString() };

		// OpenAI
		static public Model GPT4_O => Of("gpt-4o", AIServerType.OpenAI);
		static public Model GPT4_Turbo => Of("gpt-4-turbo", AIServerType.OpenAI);
		static public Model ChatGPT_Turbo => Of("gpt-3.5-turbo", AIServerType.OpenAI);
		static public Model GPT4 => Of("gpt-4", AIServerType.OpenAI);
		static public Model ChatGPT_TextEmbedding => Of("text-embedding-ada-002", AIServerType.OpenAI);
		static public Model DALLE3 => Of("dall-e-3", AIServerType.OpenAI);
		static public Model TTS_HD => Of("tts-1-hd", AIServerType.OpenAI);
		// DashScopeAI
		static public Model Qwen15_110BChat => Of("qwen1.5-110b-chat", AIServerType.DashScopeAI);
		static public Model Qwen2_72BChat => Of("qwen2-72b-instruct", AIServerType.DashScopeAI);
		static public Model Qwen15_72BChat => Of("qwen1.5-72b-chat", AIServerType.DashScopeAI);
		static public Model Qwen_72BChat => Of("qwen-72b-chat", AIServerType.DashScopeAI);
		static public Model Qwen_Turbo => Of("qwen-turbo", AIServerType.DashScopeAI);
		static public Model Qwen_Plus => Of("qwen-plus", AIServerType.DashScopeAI);
		static public Model Qwen_Max => Of("qwen-max", AIServerType.DashScopeAI);
		static public Model Qwen_TextEmbedding => Of("text-embedding-v2", AIServerType.DashScopeAI);
		// BaiduAI: the id is the last segment of the request URL
		static public Model Ernie4_Preview => Of("ernie-4.0-8k-preview", AIServerType.BaiduAI);
		static public Model Ernie35_Preview => Of("ernie-3.5-8k-preview", AIServerType.BaiduAI);
		static public Model Ernie35_128K => Of("ernie-3.5-128k", AIServerType.BaiduAI);
		static public Model Baidu_TextEmbedding => Of("embedding-v1", AIServerType.BaiduAI);
		// ZhipuAI
		static public Model Glm4_0520 => Of("glm-4-0520", AIServerType.ZhipuAI);
		static public Model Glm4 => Of("glm-4", AIServerType.ZhipuAI);
		static public Model Glm3_Turbo => Of("glm-3-turbo", AIServerType.ZhipuAI);
		static public Model Zhipu_TextEmbedding => Of("embedding-2", AIServerType.ZhipuAI);
		// SenseNovaAI
		static public Model SenseChat_5 => Of("SenseChat-5", AIServerType.SenseNovaAI);
		static public Model SenseChat => Of("SenseChat", AIServerType.SenseNovaAI);
		static public Model SenseChat_32K => Of("SenseChat-32K", AIServerType.SenseNovaAI);
		static public Model SenseChat_128K => Of("SenseChat-128K", AIServerType.SenseNovaAI);
		static public Model SenseChat_Turbo => Of("SenseChat-Turbo", AIServerType.SenseNovaAI);
		static public Model SenseNova_TextEmbedding => Of("nova-embedding-stable", AIServerType.SenseNovaAI);
		// GoogleAI: the id is part of the request URL
		static public Model Google_Gemini15 => Of("gemini-1.5-pro", AIServerType.GoogleAI);
		static public Model Google_Gemini10 => Of("gemini-1.0-pro", AIServerType.GoogleAI);
		static public Model Google_TextEmbedding => Of("text-embedding-004", AIServerType.GoogleAI);
		// LocalAI
		static public Model Local_7B => Of("qwen:7b", AIServerType.LocalAI);
		static public Model Local_llama3 => Of("llama3", AIServerType.LocalAI);
		static public Model Local_mistral => Of("mistral", AIServerType.LocalAI);
		static public Model Local_gemma => Of("gemma", AIServerType.LocalAI);
		static public Model Nomic_TextEmbedding => Of("nomic-embed-text", AIServerType.LocalAI);
		static public Model Local_AINow => Of("AINow", AIServerType.LocalAI);
	}
}
