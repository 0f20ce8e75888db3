/*
 * Nested classes that mirror a JSON reply shaped as response.props, where props holds a "#v"
 * string list bound to V and a "v" object list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    class OneC
    {

        public class Props
        {

            [JsonProperty("#v")]
            public List<string> V { get; set; }
            public List<object> v { get; set; }
        }

        public class Response
        {
            public Props props { get; set; }
        }

        public class Root
        {
            public Response response { get; set; }
        }
    }
}
