/*
 * Reports a vehicle's registration as complete to the remote API by POSTing its plate with a
 * Bearer token and reading back a boolean.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Plugin.Maui.Audio;

using CommunityToolkit.Maui.Core;
using System.Net.Http.Json;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using EvmeTro.Models;

namespace EvmeTro.Servicios.Cysalor
{
    public class Digitalizacion
    {
        public async Task<bool> InscripcionCompleta(string token,string Placa)
        {
            string url = $"https://api.example/api/InscripcionCysalor/InscripcionCompleta";
            // Serialized as {"Placa":"<value>"}; the anonymous property name becomes the JSON key.
            var FOvdatos = new
            {
                Placa=Placa
            };
            // A new client per call, disposed when the method returns, so nothing is shared
            // between calls.
            using var cliente = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                request.Content = new StringContent(JsonConvert.SerializeObject(FOvdatos), Encoding.UTF8, "application/json");


                var response = await cliente.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    // Only a body that is a JSON boolean deserializes; any other content throws
                    // and the catch returns false, the same result as a refusal.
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
