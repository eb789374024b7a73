/*
 * Wraps the delivery API with calls that list store requests, load a sale's delivery data or one
 * line item, assign a courier, report arrival and send a delivery comment. It also declares the
 * DTOs those calls deserialize. Each method puts the token in the query string, except the first
 * list loader, which sends it only in a Bearer header. Each sends one request on a fresh
 * HttpClient and parses the body with Newtonsoft.Json. The two list loaders catch every exception
 * and return null. The other methods let network and parse errors propagate and return null or
 * false on any status other than 200.
 */
using Newtonsoft.Json;
using EvmeTro.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static EvmeTro.Servicios.Cysalor.SolbeMex;

namespace EvmeTro.Servicios.Cysalor
{
    /// <summary>
    /// Client for the delivery API. The result fields are shared by every call on one instance; a
    /// failed call returns false or null, not what an earlier call stored.
    /// </summary>
    public class SolbeMex
    {
        /// <summary>
        /// Holds the last parsed bool from NotificarLlegada, AsignarDomiciliario or
        /// ComentarioLlegada; a failed call returns false whatever it holds.
        /// </summary>
        bool result;
        List<SolbeMexs> Stores;
        /// <summary>
        /// Only a 200 reply in CargarModeloVenta sets this field. The method's second status check,
        /// not this field, decides whether it is returned.
        /// </summary>
        ModeloDomi domi;
        ListaVentas lventas;
        SolbeMexs Store;


        /// <summary>
        /// POSTs to the list endpoint with the token only in a Bearer header. Any 2xx status counts
        /// as success here, whereas most methods in this class accept only an exact 200.
        /// </summary>
        public async Task<List<SolbeMexs>> CargarSolicitudesDomi(string Token)
        {
            Uri uri = new Uri("https://api.entregas.example/api/SolbeMex/CargarSolicitudesSolbeMex");
            using var httpClient = new HttpClient();
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
                // SerializeObject(null) yields the JSON literal null, so the request body is the
                // text null sent as application/json rather than an empty body.
                request.Content = new StringContent(JsonConvert.SerializeObject(null), Encoding.UTF8, "application/json");
                var valor = await httpClient.SendAsync(request);
                if (valor.IsSuccessStatusCode)
                {
                    var content = await valor.Content.ReadAsStringAsync();
                    // A reply body of null deserializes to a null list, so callers can't tell that
                    // reply from a failed call.
                    return JsonConvert.DeserializeObject<List<SolbeMexs>>(content);
                }
                else
                {

                    return null;
                }

            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// The token goes both in the query and in the Bearer header. Null is returned on
        /// failure, as in CargarSolicitudesDomi.
        /// </summary>
        public async Task<List<SolbeMexs>> CargarSolicitudesDomiAsig(string Token)
        {
            // The token is appended unescaped, so it must already be URL-safe. A '+' or '&' in it
            // would change the query the server reads.
            string url = "https://api.entregas.example/api/SolbeMex/CargarSolicitudesSolbeMexAsig?Token=" + Token;
            using var httpClient = new HttpClient();

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Accept", "application/json");
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
                var valor = await httpClient.SendAsync(request);
                // As in CargarSolicitudesDomi, any 2xx status is treated as success.
                if (valor.IsSuccessStatusCode)
                {
                    var responseString = await valor.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<SolbeMexs>>(responseString);
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Only a 200 response updates domi. Any other status returns null. Network errors are not
        /// caught and reach the caller.
        /// </summary>
        public async Task<ModeloDomi> CargarModeloVenta(string Token, int idv)
        {
            // Unlike the two list loaders, this method has no try block and sends no Bearer
            // header. The token travels only in the query string.
            string url = "https://api.entregas.example/api/SolbeMexDomiAsig/DatosVenta?Token=" + Token + "&idv=" + idv;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);


            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                // A body of null deserializes to null and overwrites domi, so a 200 reply with no
                // data returns null, just like a failed call.
                var content = JsonConvert.DeserializeObject<ModeloDomi>(Result);
                domi = content;



            }
            // Checking the status again, rather than returning domi directly, keeps a model stored
            // by an earlier successful call from being returned after a non-200 reply.
            return response.StatusCode == HttpStatusCode.OK ? domi : null;
        }
        public async Task<bool> NotificarLlegada(string Token, int Idv, int idv)
        {
            string url = "https://api.entregas.example/api/SolbeMexEntrega/NotificarLlegada?Token=" + Token + "&Idv=" + Idv;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);


            // Only an exact 200 counts. Other 2xx codes return false.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                // The body must be a JSON boolean such as true or false. Anything else, including
                // null, makes DeserializeObject throw, and nothing in this method catches it.
                var content = JsonConvert.DeserializeObject<bool>(Result);
                result = content;



            }
            // On a non-200 status the && short-circuits, so the shared result field is read only
            // on the path where this call has just set it. For example, true stored by an earlier
            // call followed by a 500 reply gives false.
            return response.StatusCode == HttpStatusCode.OK && result;
        }
        /// <summary>
        /// Returns the server's bool on 200, otherwise false.
        /// </summary>
        public async Task<bool> AsignarDomiciliario(string Token, int Idstore)
        {
            // Idstore is written into the query as a decimal integer, and Token is appended
            // unescaped as in the other methods.
            string url = "https://api.entregas.example/api/SolbeMex/AsignarDomi?Token=" + Token + "&Idstore=" + Idstore;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                var content = JsonConvert.DeserializeObject<bool>(Result);
                // Writes the same shared field that NotificarLlegada and ComentarioLlegada use.
                // The return below reads it only on the 200 path.
                result = content;



            }
            return response.StatusCode == HttpStatusCode.OK && result;
        }
        /// <summary>
        /// Keeps the last loaded item in lventas; a non-200 reply returns null.
        /// </summary>
        public async Task<ListaVentas> CargarEstado(string Token, int idlv)
        {
            // Loads one line item by idlv. A 200 reply with a null body stores null and returns
            // it.
            string url = "https://api.entregas.example/api/SolbeMexDomiAsig/CargaEstado?Token=" + Token + "&idlv=" + idlv;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                var content = JsonConvert.DeserializeObject<ListaVentas>(Result);
                lventas = content;



            }
            return response.StatusCode == HttpStatusCode.OK ? lventas : null;
        }

        /// <summary>
        /// Shares the Store field; a non-200 reply returns null.
        /// </summary>
        public async Task<SolbeMexs> CargarEstadoStore(string Token, int Idstore)
        {
            // Queries one store request by its integer id under the query key IdStore. Network and
            // parse errors propagate to the caller.
            string url = "https://api.entregas.example/api/SolbeMexEntrega/CargarEstadoStore?Token=" + Token + "&IdStore=" + Idstore;

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                // Parses the body as a single SolbeMexs object rather than as the list that the
                // two loaders above expect.
                var content = JsonConvert.DeserializeObject<SolbeMexs>(Result);
                Store = content;



            }
            return response.StatusCode == HttpStatusCode.OK ? Store : null;
        }
        /// <summary>
        /// The comment and Filename are escaped. A null comment is sent as an empty value.
        /// </summary>
        public async Task<bool> ComentarioLlegada(string Token, int Idv, string ComentarioEntrega, string Filename)
        {
            // The comment and file name are percent-encoded, so a comment of a b&c becomes
            // a%20b%26c and its & can't split the query. Filename has no null fallback, and
            // Uri.EscapeDataString throws ArgumentNullException on null, so callers must pass a
            // string. Because this is a GET, the whole comment goes into the URL itself.
            string url = "https://api.entregas.example/api/SolbeMexCysalor/ComentarioEntrega?Token=" + Token + "&Idv=" + Idv + "&Comentario=" + Uri.EscapeDataString(ComentarioEntrega ?? string.Empty) + "&ComprobanteEntrega=" + Uri.EscapeDataString(Filename);

            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            request.Headers.Add("Accept", "application/json");


            HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);


            if (response.StatusCode == HttpStatusCode.OK)
            {
                var Result = await response.Content.ReadAsStringAsync();
                var content = JsonConvert.DeserializeObject<bool>(Result);
                result = content;



            }
            return response.StatusCode == HttpStatusCode.OK && result;
        }


        /// <summary>
        /// Holds one store delivery request as the API returns it. Apart from id, the ids and all
        /// the dates are strings and are not parsed here. The two list loaders and
        /// CargarEstadoStore produce this type.
        /// </summary>
        public class SolbeMexs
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
        /// <summary>
        /// Holds one sale, with its money amounts as integers and its line items in a navigation
        /// collection. In this file it reaches the client only nested inside ModeloDomi.
        /// </summary>
        public class Ventas
        {
            public int id { get; set; }
            public DateTime DiaVenta { get; set; }
            public DateTime FechaPagoPedido { get; set; }
            public string FechaRecibidoDespacho { get; set; }
            public string FechaEntrega { get; set; }
            public string FechaEntregaCliente { get; set; }
            public int Subtotal { get; set; }
            public int Iva { get; set; }
            public int Total { get; set; }
            public string Username { get; set; }
            public string Estado { get; set; }
            public string Opinion { get; set; }
            public int idd { get; set; }
            public int idds { get; set; }
            public int idmp { get; set; }
            public string idrecolecto { get; set; }
            public string ComprobantePago { get; set; }
            public bool ProductoEntregado { get; set; }
            public int PrecioEnvio { get; set; }
            public string Domiciliario { get; set; }
            public bool Reclamo_activo { get; set; }
            public bool Llegada_Punto_E { get; set; }
            public string Motivo_reclamo { get; set; }
            public string Respuesta_reclamo { get; set; }
            public string Comentarios_Opinion { get; set; }
            public string Saldo { get; set; }
            public string ComprobanteEntrega { get; set; }
            public string ComentariosEntrega { get; set; }
            public virtual ICollection<ListaVentas> ListaVentas { get; set; }



        }
        /// <summary>
        /// Holds one line item of a sale, linked by VentaId. CargarEstado returns a single item,
        /// while ModeloDomi carries the sale's full list.
        /// </summary>
        public class ListaVentas
        {
            public int id { get; set; }
            public int VentaId { get; set; }
            public int ProductoId { get; set; }
            public string NombreP { get; set; }
            public string UbicacionR { get; set; }
            public string? Mapa { get; set; }
            public string? Filename { get; set; }
            public int Cantidad { get; set; }
            public bool Entregado { get; set; }
            public string? Fechaentrega { get; set; }
            public bool EntregadoCysalor { get; set; }
            public string? FechaEntregaCysalor { get; set; }
            public bool ReclamoActivo { get; set; }
            public string? FechaIniReclamo { get; set; }
            public string? FechaFinReclamo { get; set; }
            public string? Motivo_reclamo { get; set; }
            public string? Respuesta_reclamo { get; set; }
            public bool Cancelado { get; set; }
            public string idrecolector { get; set; }
            public string? idrecolectorentrega { get; set; }
            public bool Calificado { get; set; }

            /// <summary>
            /// This Total is a float, whereas Ventas holds its amounts as int, so an item total can
            /// carry a fraction.
            /// </summary>
            public float Total { get; set; }


        }
        /// <summary>
        /// Holds the payload that CargarModeloVenta deserializes in one reply: the sale, a user
        /// profile as Dperfil, the delivery address split into separate string fields, the line
        /// items and the store request.
        /// </summary>
        public class ModeloDomi
        {
            public virtual Ventas Ventas { get; set; }
            public virtual Dperfil User { get; set; }
            public virtual string Barrio { get; set; }   
            public virtual string Direccion { get; set; }
            public virtual string Departamento { get; set; }
            public virtual string DataAdd { get; set; }  
            public virtual string TelefonoAdd { get; set; }


            public virtual List<ListaVentas> ListaVentas { get; set; }
            public virtual SolbeMexs Store { get; set; }
        }
    }
}
