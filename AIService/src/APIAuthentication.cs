/*
 * Holds the credentials used for requests: an API key, an optional secret key and an optional
 * organization ID, and a plain string converts implicitly into a key-only instance. ValidateAPIKey
 * builds a BaseAI around this object and lists models, and reports an empty key, any exception or
 * an empty model list as invalid.
 */
using AIService.Models;
using AIService.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AIService;

public class APIAuthentication
{
    /// <summary>
    /// The API key or service principal client secret.
    /// </summary>
    public string APIKey { get; set; }

    /// <summary>
    /// Client secret to connect using a service principal.
    /// </summary>
    public string SecretKey { get; set; }

    /// <summary>
    /// The OpenAI Organization ID (default: null).
    /// </summary>
    public string OpenAIOrganization { get; set; }

    /// <summary>
    /// Allows implicit conversion of a <see cref="string"/> to an <see cref="APIAuthentication"/>.
    /// </summary>
    /// <param name="key"></param>
    public static implicit operator APIAuthentication(string key) => new APIAuthentication(key);

    /// <summary>
    /// Leaves SecretKey and OpenAIOrganization null; the implicit string conversion goes through
    /// this constructor.
    /// </summary>
    public APIAuthentication(string apiKey)
    {
        APIKey = apiKey;
    }

    public APIAuthentication(string apiKey, string aSecretKey)
    {
        APIKey = apiKey;
        SecretKey = aSecretKey;
    }

    /// <summary>
    /// Validates the API Key by attempting to fetch models from OpenAI.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ValidateAPIKey()
    {
        // Returns before any network call when no key is set.
        if (string.IsNullOrEmpty(APIKey))
        {
            return false;
        }
        BaseAI api = new BaseAI(this);
        List<Model> models;
        try
        {
            models = await api.Models.GetModelsAsync();
        }
        catch (Exception)
        {
            // Any failure, whether from the network, an HTTP error reply or parsing, is reported
            // as an invalid key and is not propagated.
            return false;
        }
        return models.Count > 0;
    }
}
