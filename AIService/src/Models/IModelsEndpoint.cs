/*
 * Declares lookup of one model's details by ID and listing of all models.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AIService.Models;
using Newtonsoft.Json;

namespace AIService.Models
{
    public interface IModelsEndpoint
    {
        Task<AIService.Models.Model> RetrieveModelDetailsAsync(string aID);
        /// <summary>
        /// A one-argument call binds to the overload above, because C# prefers the candidate that
        /// needs no defaulted parameters.
        /// </summary>
        Task<AIService.Models.Model> RetrieveModelDetailsAsync(string aID, APIAuthentication auth = null);
        Task<List<Model>> GetModelsAsync();
    }
}
