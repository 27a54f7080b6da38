using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Integrador_TEF.client
{
    public class SimClient
    {
        public HttpResponseMessage EnviaConfirmacao(string texto, string empresa, string venda)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(Properties.Settings.Default.SimUrl);


                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

                // Empresa and venda are concatenated into the query string without URL-encoding. The
                // call blocks on Result until the sales system answers, and the caller disposes the
                // response.
                return client.PostAsync("rest/integracaoTef/confirmacao?empresa=" + empresa + "&venda=" + venda, new StringContent(texto, Encoding.UTF8, "text/plain")).Result;
            }
        }



    }
}
