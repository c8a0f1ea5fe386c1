/*
 * Base class whose ToString returns the object as single-line JSON with camel-cased property
 * names, so UserName becomes userName.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MireVo.Shared.Model
{
    public class ModelBase
    {
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings() {ContractResolver = new CamelCasePropertyNamesContractResolver()});
        }
    }
}
