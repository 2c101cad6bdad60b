using Newtonsoft.Json;
using PritaTo.Client.Common.Client;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Deep copies data contracts by a JSON round trip with the service's serializer settings.
    /// </summary>
    public static class Cloner
    {
        public static T DeepClone<T>(this T obj)
        {
            if (obj == null)
            {
                return default(T);
            }

            JsonSerializerSettings settings = JsonWebServiceHelper.SerializerSettings;
            // Lists filled by a constructor are replaced, not appended to.
            settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
            string json = JsonConvert.SerializeObject(obj, settings);
            return (T)JsonConvert.DeserializeObject(json, obj.GetType(), settings);
        }
    }
}
