/*
 * Reads and updates a value for a user, identified by a token, through two GET calls to the
 * delivery API, and declares the alert-level enum. Each method builds its own URL, sends one
 * request on a new HttpClient and parses the body with Newtonsoft.Json. The methods share no
 * state, so they can be called in any order. A non-200 reply gives an empty string from the read
 * and false from the update. Network errors are not caught and reach the caller.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using static EvmeTro.Models.Login;

namespace EvmeTro.Models
{
    public class ModelSeguridad
    {
        
        /// <summary>
        /// Token is appended to the URL unescaped, so it must already be URL-safe.
        /// </summary>
        public async Task<string> ConsultarNumeroP(string Token)
        {
            string result = string.Empty;
            string url = "https://api.entregas.example/api/ProcesosCon/ConsultarNumeroP?Token=" + Token;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                 // The body must be a JSON string literal. A reply of "123" gives 123, and a reply
                 // of null gives null rather than the empty default.
                 result = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(content);
                

            }

            return result;
        }
        /// <summary>
        /// Returns false on any non-200 reply. NumeroP is escaped, so a leading '+' reaches the
        /// server.
        /// </summary>
        public async Task<bool> ActualizaNumeroP(string Token, string NumeroP)
        {
            bool result = false;
            string url = "https://api.entregas.example/api/ProcesosIni/ActualizarNumeroP?Token=" + Token + "&NumeroP="+Uri.EscapeDataString(NumeroP);

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                 // The body must be a JSON boolean. A reply of true returns true, while a body
                 // that isn't a boolean makes DeserializeObject throw, and nothing here catches
                 // it.
                 result = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(content);


            }

            return result;
        }


    }




    /// <summary>
    /// The members take the default values 0, 1 and 2 in this order, so comparisons rank Critico
    /// above Alerta above Info.
    /// </summary>
    public enum NivelAlerta
    {
        Info,
        Alerta,
        Critico
    }
}
