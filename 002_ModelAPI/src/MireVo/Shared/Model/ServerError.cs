/*
 * Holds an HTTP status code, its description and an error message. ToString gives JSON without the
 * camel-case resolver that ModelBase passes.
 */
using Newtonsoft.Json;

namespace MireVo.Shared.Model
{
    public class ServerError
    {
        public ServerError() { }

        public int HttpStatusCode { get; set; }
        public string HttpStatusDescription { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

}
