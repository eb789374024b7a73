/*
 * Fetches a history list of requests and a profile photo string for the token holder with GET
 * requests that put the token in the query string. Each method stores its last successful result
 * in a field and returns that field. A failed call therefore hands back the previous value rather
 * than a failure marker. Exceptions are not caught here and reach the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Authentication;
using Newtonsoft.Json;
using System.Collections.Generic;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Net.Http.Headers;

namespace EvmeTro.Servicios.Cysalor
{
    public class Domis
    {
        public class HsolbeMexs
        {
            public int id { get; set; }
            public string idv { get; set; }
            public string iddomicialiario { get; set; }
            public string Estado { get; set; }
            public string Ciudad { get; set; }
            public string FechaCreado { get; set; }
            public string FechaAsignado { get; set; }
            public string FechaEntregado { get; set; }
        }

        List<HsolbeMexs> Stores;

        public async Task<List<HsolbeMexs>> CargarHSolicitudesDomi(string Token)
        {
            string url = "https://api.example/api/GesDomi/CargarHSolicitudesSolbeMex?Token=" + Token;

            // Crear el cliente HttpCliente para enviar la solicitud
            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);
            request.Headers.Add("Accept", "application/json");
            HttpClient cliente = new HttpClient();
            HttpResponseMessage response = await cliente.SendAsync(request);

            // Only status 200 counts: a 204 or another 2xx leaves Stores untouched, so the method
            // returns the previous list, or null if none was ever loaded.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                List<HsolbeMexs> actualizado = JsonConvert.DeserializeObject<List<HsolbeMexs>>(await response.Content.ReadAsStringAsync());
                Stores = actualizado;
            }
            return Stores;
        }

        string resul = "";

        public async Task<string> CargarFotoPerfil(string Token)
        {

            string url = $"https://api.example/api/Carnet/FotoCarnet?Token="+ Token;
            HttpClient httpClient = new HttpClient();
            // BaseAddress is set to the full URL, but GetAsync receives the same absolute URL,
            // which takes precedence over the base.
            httpClient.BaseAddress = new Uri(url);
            var Postearrespuesta = await httpClient.GetAsync(url);

            if (Postearrespuesta.IsSuccessStatusCode)
            {
                string resultado = Postearrespuesta.Content.ReadAsStringAsync().Result;

                // The body is read as a JSON string, so it must be quoted: a body of "abc" with
                // its quotes gives abc, while unquoted text throws.
                resul = JsonConvert.DeserializeObject<string>(resultado);
            }
            return resul;
        }
    }
}
