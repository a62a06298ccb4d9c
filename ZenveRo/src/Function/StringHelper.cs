/*
 * Merges two JSON objects into a new one, where the second object's value wins on a shared key. It
 * then adds the application-data path under the key named by LogPath and, when a registration
 * exists, its JSON form under the key named by Login.
 */
using CytaNo.Function;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ZenveRo.Function
{
    internal class StringHelper : StringHelperBase
    {
        public JObject MergeJsonObjects(JObject aFirst, JObject aSecond)
        {
            // Builds a new object, so aFirst itself is not modified.
            JObject lResult = new JObject(aFirst);
            foreach (KeyValuePair<string, JToken> lItem in aSecond)
            {
                lResult[lItem.Key] = lItem.Value;
            }

            lResult[GlobalHelper.CurrentAIConfiguration.LogPath] = GlobalHelper.CurrentOutlook.ApplicationDataPath;

            var lAppRegistration = GlobalHelper.CurrentAIConfiguration.GetAppRegistration();
            if (lAppRegistration != null)
            {
                lResult[GlobalHelper.CurrentAIConfiguration.Login] = JObject.Parse(JsonConvert.SerializeObject(lAppRegistration));
            }

            return lResult;
        }
    }
}
