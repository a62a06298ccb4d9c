/*
 * Base for every deserialized result. The JSON body supplies created, model and object, while
 * Organization, RequestId, ProcessingTime and OpenAIVersion are ignored by JSON and filled from
 * response headers by the endpoint request methods after deserialization.
 */
using AIService.Models;
using Newtonsoft.Json;
using System;

namespace AIService;

public abstract class APIResultBase
    {
        /// <summary>
        /// The time at which this result was generated.
        /// </summary>
        [JsonIgnore]
        public DateTime? Created { get { return CreatedUnixTime.HasValue ? DateTimeOffset.FromUnixTimeSeconds(CreatedUnixTime.Value).DateTime : (DateTime?)null; } }

        /// <summary>
        /// Seconds since the Unix epoch, which Created converts: 86400 reads as one day after the
        /// epoch, and null gives a null Created. The value comes from DateTimeOffset.DateTime, so
        /// it holds UTC time with Kind Unspecified.
        /// </summary>
        [JsonProperty("created")]
        public long? CreatedUnixTime { get; set; }

        /// <summary>
        /// Which model was actually used.
        /// </summary>
        [JsonProperty("model")]
        public Model Model { get; set; }

        /// <summary>
        /// The originating object
        /// </summary>
        [JsonProperty("object")]
        public string Object { get; set; }
        /// <summary>
        /// The OpenAI Organization identifier.
        /// </summary>
        [JsonIgnore]
        public string Organization { get; internal set; }
        /// <summary>
        /// The approximate server processing time.
        /// </summary>
        [JsonIgnore]
        public TimeSpan ProcessingTime { get; internal set; }
        /// <summary>
        /// The OpenAI requestId, useful for troubleshooting (unique only to the organization).
        /// </summary>
        [JsonIgnore]
        public string RequestId { get; internal set; }
        /// <summary>
        /// Used internally to capture the openai-version header returned from the OpenAI APIs.
        /// </summary>
        [JsonIgnore]
        public string OpenAIVersion { get; internal set; }
    }
