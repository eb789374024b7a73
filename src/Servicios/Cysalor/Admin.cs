/*
 * Wraps three authenticated calls to the Admin endpoints of the remote API: listing pending
 * requests, loading one request with its profile and documents, and activating one by Id. Each
 * method creates its own HttpClient and sends a POST. The POST carries the token as a Bearer
 * header and a JSON body, and Newtonsoft.Json deserializes the reply. No state passes between the
 * calls, so the caller supplies the token on every call. Failures never reach the caller as
 * exceptions: a non-success status or any thrown error becomes null or false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Plugin.Maui.Audio;
using EvmeTro.Models;

namespace EvmeTro.Servicios.Cysalor
{
    public class Admin
    {
        /// <summary>
        /// Shape of each item in the list returned by CargarSolicitudesDomi; Newtonsoft matches
        /// JSON keys to these property names without regard to case.
        /// </summary>
        public class SolicitudesDomi
        {
            public string Id { get; set; }
            public string Nombre { get; set; }
            public string Imagen { get; set; }
        }
        List<SolicitudesDomi> solicitudesadd = new List<SolicitudesDomi>();
        public async Task<List<SolicitudesDomi>> CargarSolicitudesDomi(string Token)
        {
            string url = "https://api.example/api/Admin/CargarSolicitudesDomi";

            // Crear el cliente HttpCliente para enviar la solicitud
            using var cliente = new HttpClient();

            // Wrapping the whole exchange sends network errors, timeouts and malformed JSON to the
            // catch instead of to the caller.
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // SerializeObject(null) yields the JSON literal null, so the POST carries no
                // parameters and only the Bearer token comes from the caller.
                request.Content = new StringContent(JsonConvert.SerializeObject(null), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // A body that is not a JSON array throws during deserialization, and the catch
                    // below turns that into null as well.
                    return JsonConvert.DeserializeObject<List<SolicitudesDomi>>(apiResponse);
                }

                return null; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return null; // En caso de error
            }
        }
        public class DocumentosD
        {
            public string Id { get; set; }
            public string Nombre { get; set; }
            public string Filename { get; set; }
            public string Iduser { get; set; }
            public string Modificaciones { get; set; }
        }
        /// <summary>
        /// Detail of one request: the profile object plus its attached documents, both filled from
        /// a single JSON response.
        /// </summary>
        public class SolicitudesDomiciliario
        {
            public virtual Dperfil Dperfil { get; set; }
            public List<DocumentosD> DocumentosDs { get; set; }
        }
        SolicitudesDomiciliario solicitud = new SolicitudesDomiciliario();
        public async Task<SolicitudesDomiciliario> CargarSolicitudDomi(string Token, string Id)
        {
            string url = "https://api.example/api/Admin/CargarSolicitudDomi";
            // Serialized as {"Id":"<value>"}; the anonymous property name becomes the JSON key.
            var Datos = new
            {
                Id=Id
            };
            // Crear el cliente HttpCliente para enviar la solicitud
            using var cliente = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                request.Content = new StringContent(JsonConvert.SerializeObject(Datos), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<SolicitudesDomiciliario>(apiResponse);
                }

                return null; // Si la respuesta no es exitosa
            }
            catch (Exception ex)
            {
                return null; // En caso de error
            }
        }

        /// <summary>
        /// Returns the server's boolean reply; false covers both a refusal and any transport or
        /// parsing failure, so callers cannot tell them apart.
        /// </summary>
        public async Task<bool> ActivarDomi(string Token, string Id)
        {
            string url = "https://api.example/api/Admin/ActivarDomi";
            var Datos = new
            {
                Id = Id
            };
            // Crear el cliente HttpCliente para enviar la solicitud
            using var cliente = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                request.Content = new StringContent(JsonConvert.SerializeObject(Datos), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // Only a body that is a bare JSON boolean such as true deserializes; anything
                    // else throws and the catch maps it to false.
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
