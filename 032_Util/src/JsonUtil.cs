/*
 * Instance wrapper that serializes objects to JSON and back with Newtonsoft.Json's default
 * settings.
 */
using Newtonsoft.Json;

namespace Util
{
    public class JsonUtil
    {
        public T DeSerialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
