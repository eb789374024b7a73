/*
 * Reads and updates subscription records for two products on the Admin API, with one pair of
 * methods per product that share identical logic. The load methods POST an empty JSON body and
 * deserialize a SuscripcionActual holding an id, cutoff date and price. The update methods POST
 * those same three values and read a boolean result. Each call opens and disposes its own
 * HttpClient and authenticates with the Bearer token passed in. A non-success status or any
 * exception becomes null for loads and false for updates, so nothing is thrown to the caller.
 */
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using EvmeTro.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace EvmeTro.Servicios.Sicat
{
    public class Licencias
    {
        /// <summary>
        /// Subscription snapshot used by both products; Newtonsoft parses FechaCorte from the JSON
        /// date, while Precio stays a string as received.
        /// </summary>
        public class SuscripcionActual
        {
            public string Id { get; set; }
            public DateTime FechaCorte { get; set; }
            public string Precio { get; set; }
        }

        bool actualiza;
        SuscripcionActual suscripcion = new SuscripcionActual();
        public async Task<SuscripcionActual> CargarSuscripcionTalterix(string Token)
        {
            string url = "https://api.example/api/Admin/InfoSuscripcionTalterix";

            using var cliente = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // SerializeObject(null) produces the literal null, so the request carries no
                // parameters other than the token.
                request.Content = new StringContent(JsonConvert.SerializeObject(null), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // A body missing some fields still deserializes: absent properties keep their
                    // defaults, e.g. FechaCorte becomes DateTime.MinValue and Precio null.
                    return JsonConvert.DeserializeObject<SuscripcionActual>(apiResponse);
                }

                return null; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return null; // En caso de error
            }
        }

        public async Task<bool> ActualizarSusTalterix(string Token,string Id,DateTime FechaCorte, string Precio)
        {
            string url = $"https://api.example/api/Admin/ActualizarSusTalterix";

            using var cliente = new HttpClient();
            // Serialized as {"Id":..,"FechaCorte":..,"Precio":..}; Newtonsoft writes the DateTime
            // in ISO 8601 form by default, and its DateTimeKind decides whether an offset or a Z
            // suffix is added.
            var Datos = new
            {
                Id = Id,
                FechaCorte = FechaCorte,
                Precio = Precio
            };
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                request.Content = new StringContent(JsonConvert.SerializeObject(Datos), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // True only when the body is the JSON literal true; a body such as ok without
                    // quotes throws during deserialization and the catch turns it into false.
                    return JsonConvert.DeserializeObject<bool>(apiResponse);
                }

                return false; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return false; // En caso de error
            }
        }

        /// <summary>
        /// Same contract as CargarSuscripcionTalterix, against the Sylara endpoint.
        /// </summary>
        public async Task<SuscripcionActual> CargarSuscripcionSylara(string Token)
        {
            string url = "https://api.example/api/Admin/InfoSuscripcionSylara";

            using var cliente = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                request.Content = new StringContent(JsonConvert.SerializeObject(null), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // Each call returns a new object, so editing it changes no state held by this
                    // class.
                    return JsonConvert.DeserializeObject<SuscripcionActual>(apiResponse);
                }

                return null; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return null; // En caso de error
            }
        }

        /// <summary>
        /// Same contract as ActualizarSusTalterix, against the Sylara endpoint. False means either
        /// refusal or failure.
        /// </summary>
        public async Task<bool> ActualizarSusSylara(string Token, string Id, DateTime FechaCorte, string Precio)
        {
            string url = $"https://api.example/api/Admin/ActualizarSusSylara";

            // The client is declared before the try, so it is disposed on every path, including
            // the early returns inside it.
            using var cliente = new HttpClient();
            // Id, FechaCorte and Precio mirror the properties of SuscripcionActual, so an object
            // loaded with CargarSuscripcionSylara can be sent back after its date or price is
            // edited.
            var Datos = new
            {
                Id = Id,
                FechaCorte = FechaCorte,
                Precio = Precio
            };
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                request.Content = new StringContent(JsonConvert.SerializeObject(Datos), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<bool>(apiResponse);
                }

                return false; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return false; // En caso de error
            }
        }
    }
}
