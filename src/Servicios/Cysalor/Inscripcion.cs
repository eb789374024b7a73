/*
 * Wraps the remote registration API for the signed-in user. Each method takes a bearer token,
 * sends one HTTP request to a fixed endpoint, and turns the reply into a value the caller can test
 * without catching exceptions. Every call builds its own HttpClient inside a using block, so
 * nothing is shared between methods and no call order is enforced here. On a 2xx status the body
 * is parsed with Newtonsoft.Json into the declared return type. On any other status or any thrown
 * exception the method returns a fallback: null for lookups, false for boolean updates, or a
 * Respuesta with Exito false for the address operations.
 */
using Newtonsoft.Json;
using EvmeTro.Models;
using static EvmeTro.Models.Login;
using System.Net.Http.Headers;
using static EvmeTro.Servicios.Cysalor.Inscripcion;

namespace EvmeTro.Servicios.Cysalor
{
    /// <summary>
    /// Every method builds its request from its own parameters, so a result depends only on the
    /// arguments and the server, not on earlier calls made on the same instance.
    /// </summary>
    public class Inscripcion
    {
        private List<Bancos> bancos;
        private bool result;

        public class Paises
        {
            public int Id { get; set; }
            public string Nombre { get; set; }
            public string Logo { get; set; }
        }

        public class Ciudades
        {
            public int Id { get; set; }
            public string Nombre { get; set; }
            public int PaisId { get; set; }
        }

        /// <summary>
        /// Item type of the list CargarBancos returns; JSON objects map onto Id and Nombre by
        /// property name, and Newtonsoft.Json's default settings ignore any extra keys in the
        /// reply.
        /// </summary>
        public class Bancos
        {
            public int Id { get; set; }
            public string Nombre { get; set; }
        }

        
        /// <summary>
        /// Fetches the bank list with a GET, the only request here that sets an Accept header.
        /// Callers must check for null: it comes back on a non-2xx status, on a network or parse
        /// exception, and when the body is the JSON literal null. An empty array [] gives an empty
        /// list instead.
        /// </summary>
        public async Task<List<Bancos>> CargarBancos(string Token)
        {
            string URL = "https://api.inscripciones.example/api/InscripcionCysalorConsulta/CargaBancos";
            // The client is disposed when this block ends, after the body has been read into a
            // string, so the response is fully consumed before the client goes away.
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, URL);
                    request.Headers.Add("Accept", "application/json");
                    // The token is placed after the Bearer scheme exactly as given; a rejected
                    // token surfaces as a non-2xx status, which the else branch turns into null
                    // rather than an error.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    // Network errors throw here and are caught below. So does a timeout, which is
                    // 100 seconds by default for a new HttpClient and arrives as
                    // TaskCanceledException. Both return the fallback instead of propagating.
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<List<Bancos>>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return null;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends the chosen bank and returns the server's boolean verdict. A false result does not
        /// say why: it is the same for a server reply of false, a non-2xx status, a body that is
        /// not a JSON boolean (the parse throws and is caught), or a network failure.
        /// </summary>
        public async Task<bool> ActualizaBanco(string Token, string Banco)
        {

            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaBanco";
            // The anonymous object takes its property name from the variable, so the body is
            // {"Banco":"..."}; renaming the parameter changes the JSON key the server receives.
            var Beneficiario = new { Banco };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    // StringContent with UTF8 and this media type sends the body as UTF-8 JSON
                    // with Content-Type application/json; charset=utf-8.
                    request.Content = new StringContent(JsonConvert.SerializeObject(Beneficiario), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        // DeserializeObject<bool> accepts the literals true and false, so a body
                        // of true gives true; text such as ok throws a reader exception and ends
                        // in the catch, returning false.
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }

        /// <summary>
        /// Same request and result pattern as ActualizaBanco, with the account number posted under
        /// the key CuentaBanco.
        /// </summary>
        public async Task<bool> ActualizaCuenta(string Token, string CuentaBanco)
        {

            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaCuentaBanco";
            // Sent as {"CuentaBanco":"..."}; the string is passed through untouched, so formatting
            // such as leading zeros reaches the server exactly as the caller supplies it.
            var Cuenta = new { CuentaBanco };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);
                    
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(Cuenta), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }
        /// <summary>
        /// Posts four personal fields in one request and reports the server's boolean answer, with
        /// false also standing for any HTTP or exception failure.
        /// </summary>
        public async Task<bool> UltimosDatos(string token, string genero, string tipoD, string documento, string fechaN)
        {
            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaDatosF";
            // Keys come from the parameter names, giving
            // {"genero":...,"tipoD":...,"documento":...,"fechaN":...}; fechaN is a string, so
            // whatever date format the caller builds is sent unchanged, with no parsing or
            // validation here.
            var datos = new { genero, tipoD, documento, fechaN };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(datos), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends no data besides the token and returns the parsed boolean, with false on any HTTP
        /// error or exception.
        /// </summary>
        public async Task<bool> ActualizaDocumento(string token)
        {

            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaDocumentos";
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // SerializeObject(null) yields the text null, so the request carries a JSON
                    // body of null with a JSON content type rather than an empty body; the user is
                    // identified only by the Authorization header.
                    request.Content = new StringContent(JsonConvert.SerializeObject(null), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }


        /// <summary>
        /// Same token-only, null-body request as ActualizaDocumento against a different endpoint;
        /// the boolean reply follows the same false-on-failure rule.
        /// </summary>
        public async Task<bool> ActualizaFotoP(string token)
        {
            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaFotoP";
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(null), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts country and city together as strings under the keys Pais and Ciudad; a null
        /// argument is still written as a null property, since Newtonsoft.Json includes null values
        /// by default.
        /// </summary>
        public async Task<bool> ActualizaPaisCiudadBase(string token, string Pais, string Ciudad)
        {
            var datosCiudad = new { Pais, Ciudad };
            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaCiudadPais";
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(datosCiudad), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts the transport choice under the key Mtransporte and returns the parsed boolean,
        /// false on any failure.
        /// </summary>
        public async Task<bool> ActualizaMedioTransporte(string token, string Mtransporte)
        {
            var Transporte = new { Mtransporte };
            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaMedioTransporte";
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(Transporte), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }


        /// <summary>
        /// Loads the user's saved addresses with a POST whose body is JSON null, so the server has
        /// only the token to go on. The nullable return marks the failure case: null means the
        /// request or parsing failed, while an empty list means the call succeeded with no
        /// addresses.
        /// </summary>
        public async Task<List<Direcciones>?> CargarDirecciones(string Token)
        {        
             string URL = "https://api.inscripciones.example/api/Direcciones/Dusuario";
            
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(null), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        // Reading the body as a string and parsing it inside the try means a
                        // malformed array throws here and ends as null, just like an HTTP failure.
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<List<Direcciones>>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return null;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates an address and passes the server's Respuesta straight back on success. On
        /// failure it builds its own Respuesta with Exito false and a Mensaje, so callers can show
        /// the message without a try/catch. The success value can still be null if the server's
        /// body is the JSON literal null.
        /// </summary>
        public async Task<Respuesta> AgregarDirecion(string Token, string Nombre, string NombreContacto, string Departamento, string Ciudad, string Barrio, string Via, string N, string N2, string Complemento, string Datos_adicionales, string Telefono)
        {
            string URL = "https://api.inscripciones.example/api/Direcciones/AgregarDireccion";
            // The local variable reuses the type name Respuesta; it is the fallback object filled
            // only in the error paths, while the lowercase respuesta below holds the server's
            // answer.
            var Respuesta = new Respuesta();

            // Id and Iduser are not assigned here, so they are serialized with whatever default
            // values Direcciones gives them.
            var direccion = new Direcciones()
            {
                Nombre = Nombre,
                NombreContacto = NombreContacto,
                Departamento = Departamento,
                Ciudad = Ciudad,
                Barrio = Barrio,
                Via = Via,
                N = N,
                N2 = N2,
                Complemento = Complemento,
                Datos_adicionales = Datos_adicionales,
                Telefono = Telefono
            };
            // Wrapping the address in an anonymous object makes the fields arrive nested under the
            // key direccion, as {"direccion":{...}}, rather than at the top level of the body.
            var datosDireccion = new { direccion };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(datosDireccion), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    // Only a 2xx status reaches the parse. For other statuses the Mensaje set
                    // below interpolates the HttpStatusCode enum name, so a 404 reply reads
                    // Código: NotFound and a 500 reads Código: InternalServerError.
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var respuesta = JsonConvert.DeserializeObject<Respuesta>(Resultado);
                        return respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código: {response.StatusCode}";
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    Respuesta.Mensaje = $"Excepción al actualizar datos: {ex.Message}";
                    // The exception's own Message follows the fixed prefix; this path covers
                    // network failures as well as a 2xx body that does not parse as Respuesta.
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

        /// <summary>
        /// Fetches one address by its Id, sent as {"Id":5} for an Id of 5. It returns null for a
        /// non-2xx status or any exception, so, unlike AgregarDirecion, the caller gets no reason
        /// for the failure.
        /// </summary>
        public async Task<Direcciones> CargarDireccion(string Token, int Id)
        {
            string URL = "https://api.inscripciones.example/api/Direcciones/Gdusuario";
            var Respuesta = new Respuesta();
            var direccion = new { Id };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(direccion), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var respuesta = JsonConvert.DeserializeObject<Direcciones>(Resultado);
                        return respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return null;
                }
            }
        }


        /// <summary>
        /// Replaces an existing address and returns the server's Respuesta. On an HTTP or exception
        /// failure it returns a locally built one with Exito false and a message, following the
        /// same pattern as AgregarDirecion.
        /// </summary>
        public async Task<Respuesta> EditarDireccion(string Token, int Id, string Iduser, string Nombre, string NombreContacto, string Departamento, string Ciudad, string Barrio, string Via, string N, string N2, string Complemento, string Datos_adicionales, string Telefono)
        {
            string URL = "https://api.inscripciones.example/api/Direcciones/EditarDireccion";
            var Respuesta = new Respuesta();
            // Unlike AgregarDirecion, both Id and Iduser are set here from the caller's arguments,
            // so the whole record, including its owner value, goes to the server.
            Direcciones direccion = new Direcciones();
            direccion.Id = Id;
            direccion.Iduser = Iduser;
            direccion.Nombre = Nombre;
            direccion.NombreContacto = NombreContacto;
            direccion.Departamento = Departamento;
            direccion.Ciudad = Ciudad;
            direccion.Barrio = Barrio;
            direccion.Via = Via;
            direccion.N = N;
            direccion.N2 = N2;
            direccion.Complemento = Complemento;
            direccion.Datos_adicionales = Datos_adicionales;
            direccion.Telefono = Telefono;

            // Id appears twice in the body. With Id 7 it serializes as
            // {"Id":7,"direccion":{"Id":7,...}}, once at the top level and once inside the
            // address, both taken from the same parameter.
            var EDUsuario = new { Id, direccion };


            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(EDUsuario), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var respuesta = JsonConvert.DeserializeObject<Respuesta>(Resultado);
                        return respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código: {response.StatusCode}";
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    Respuesta.Mensaje = $"Excepción al actualizar datos: {ex.Message}";
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }


        /// <summary>
        /// Deletes the address with the given Id, sending only {"Id":...}. The error paths build
        /// the same Mensaje texts as AgregarDirecion and EditarDireccion, so callers that match on
        /// the message should expect those strings here too.
        /// </summary>
        public async Task<Respuesta> EliminarDireccion(string Token, int Id)
        {
            string URL = "https://api.inscripciones.example/api/Direcciones/EliminarDireccion";
            var Respuesta = new Respuesta();
            var direcionE = new { Id };
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(direcionE), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var respuesta = JsonConvert.DeserializeObject<Respuesta>(Resultado);
                        return respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código: {response.StatusCode}";
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    Respuesta.Mensaje = $"Excepción al actualizar datos: {ex.Message}";
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

        /// <summary>
        /// Same token-only, null-body request as ActualizaDocumento; it returns the parsed boolean,
        /// with false also covering HTTP errors and exceptions.
        /// </summary>
        public async Task<bool> ActualizaCertificadoCB(string token)
        {
            
            string URL = "https://api.inscripciones.example/api/InscripcionCysalor/ActualizaCCuentaB";
            using (var cliente = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, URL);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(JsonConvert.SerializeObject(null), System.Text.Encoding.UTF8, "application/json");
                    var response = await cliente.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var Resultado = await response.Content.ReadAsStringAsync();
                        var Respuesta = JsonConvert.DeserializeObject<bool>(Resultado);
                        return Respuesta;
                    }
                    else
                    {
                        //Retornamos al final por si hay algun problema http
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    //Retornamos por si hay alguna excepción
                    return false;
                }
            }
        }
        
    }

}
