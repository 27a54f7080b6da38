// Stand-in for Microsoft.AspNet.WebApi.Cors, which no registry here serves: only the members
// Integrador_TEF calls, as a Web API message handler. A request from a listed origin gets
// Access-Control-Allow-Origin, and its preflight OPTIONS is answered here; other origins get no
// CORS header.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    public class EnableCorsAttribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins.Split(',').Select(o => o.Trim()).ToList();
            Headers = headers;
            Methods = methods;
        }

        public IList<string> Origins { get; private set; }
        public string Headers { get; private set; }
        public string Methods { get; private set; }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute policy)
        {
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(policy));
        }

        private class CorsMessageHandler : DelegatingHandler
        {
            private readonly EnableCorsAttribute policy;

            public CorsMessageHandler(EnableCorsAttribute policy)
            {
                this.policy = policy;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                IEnumerable<string> origins;
                string origin = request.Headers.TryGetValues("Origin", out origins) ? origins.First() : null;
                // Origins are matched exactly, so "*" admits only a literal "*" origin here,
                // whereas the library treats "*" as any origin. A preflight from an unlisted
                // origin also goes on down the pipeline here, where the library answers 400.
                if (origin == null || !policy.Origins.Contains(origin))
                {
                    return await base.SendAsync(request, cancellationToken);
                }

                HttpResponseMessage response;
                IEnumerable<string> method;
                if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out method))
                {
                    IEnumerable<string> headers;
                    response = new HttpResponseMessage(HttpStatusCode.OK);
                    response.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? method : new[] { policy.Methods });
                    if (policy.Headers != "*")
                    {
                        response.Headers.Add("Access-Control-Allow-Headers", policy.Headers);
                    }
                    else if (request.Headers.TryGetValues("Access-Control-Request-Headers", out headers))
                    {
                        response.Headers.Add("Access-Control-Allow-Headers", headers);
                    }
                }
                else
                {
                    response = await base.SendAsync(request, cancellationToken);
                }
                response.Headers.Add("Access-Control-Allow-Origin", origin);
                return response;
            }
        }
    }
}
