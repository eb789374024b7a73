/*
 * Calls the profile endpoints of the signed-in user, each authenticated with a bearer token passed
 * in by the caller. CargaPerfil fetches the profile and copies each field into SecureStorage under
 * its own key. The other methods post one small JSON object to change the phone number, name,
 * password or e-mail, or to request an e-mail change. Every method opens its own HttpClient and
 * catches exceptions raised while building, sending or reading, so none reaches the caller.
 * ActualizaCelular reports failure as false, CargaPerfil not at all, and the Respuesta methods
 * through one shared Respuesta field.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using EvmeTro.Models;
using static EvmeTro.Models.Login;
using System.Net.Http.Headers;
using System.Text;

namespace EvmeTro.Servicios
{
    public class Mperfil
    {
        Dperfil perfil = new Dperfil();
        string resul = "";
        /// <summary>
        /// The single object every Respuesta-returning method hands back on a failed status or an
        /// exception. Its Mensaje and Exito are overwritten each time, so an instance a caller kept
        /// from an earlier failure shows the text of the latest one.
        /// </summary>
        Respuesta Respuesta = new Respuesta();

        /// <summary>
        /// Actualiza el celular.
        /// </summary>
        /// <param name="Celular">El celular.</param>
        public async Task<bool> ActualizaCelular(string Token, string Celular)
        {
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/ActualizaCelular";
            // The anonymous property name becomes the JSON key, giving a body such as
            // {"inputString":"<number>"}.
            var content1 = new { inputString = Celular };
            using (HttpClient cliente = new HttpClient())
            {
                // The try covers building the request as well as sending it and reading the reply,
                // so nothing from those steps escapes this method.
                try
                {
                    var peticion = new HttpRequestMessage(HttpMethod.Post, ruta);
                    // The token is placed after the Bearer scheme exactly as given. This method
                    // does not check it first.
                    peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    peticion.Content = new StringContent(JsonConvert.SerializeObject(content1), Encoding.UTF8, "application/json");
                    var mensaje = await cliente.SendAsync(peticion);
                    // Only 2xx statuses reach the body. Any other status returns false without
                    // reading it.
                    if (mensaje.IsSuccessStatusCode)
                    {
                        var jsonString = await mensaje.Content.ReadAsStringAsync();
                        // The body must be a bare JSON boolean such as true. Any other body makes
                        // DeserializeObject throw, and the catch below turns that into false as
                        // well.
                        var resultado = JsonConvert.DeserializeObject<bool>(jsonString);
                        return resultado;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // A false result does not tell a rejected number apart from an error status, a
                    // network failure or an unreadable reply.
                    return false;
                }
            }
        }

        /// <summary>
        /// Cargar perfil.
        /// </summary>
        public async Task CargaPerfil(string token)
        {
            string? ruta = "https://api.evmetro.example/api/InscripcionCysalorConsulta/CargarPerfil";
            using HttpClient cliente = new HttpClient();
            // The using declaration above disposes the client when the method returns, on every
            // path out of this try.
            try
            {
                HttpRequestMessage peticion = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(ruta)
                };
                peticion.Headers.Add("Accept", "application/json");
                peticion.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", token);
                var mensaje = await cliente.SendAsync(peticion);
                if (mensaje.IsSuccessStatusCode)
                {
                    var jsonString = await mensaje.Content.ReadAsStringAsync();
                    // This local perfil shadows the field of the same name, so the field is not
                    // changed by this method.
                    var perfil = JsonConvert.DeserializeObject<Dperfil>(jsonString);
                    // A JSON null body deserializes to null. In that case nothing is written, and
                    // every key keeps the value from the previous load.
                    if (perfil != null)
                    {
                        // Each key is written in its own awaited call, in this order. Null string
                        // fields are stored as empty strings, and non-string fields are stored
                        // through ToString, so readers must parse them back. If one write throws,
                        // the catch ends the sequence: keys written before it hold the new
                        // profile, and later keys keep their older values.
                        await SecureStorage.SetAsync("Pais", perfil.Pais ?? "");
                        await SecureStorage.SetAsync("Ciudad", perfil.Ciudad ?? "");
                        await SecureStorage.SetAsync("NombreUser", perfil.NombreCompleto ?? "");
                        await SecureStorage.SetAsync("Rol", perfil.Rol ?? ""); 
                        await SecureStorage.SetAsync("Bloqueado", perfil.Bloqueado.ToString());
                        await SecureStorage.SetAsync("Capacitado_Aprobado", perfil.Capacitado_Aprobado.ToString());
                        await SecureStorage.SetAsync("Direccion", perfil.Direccion ?? "");
                        await SecureStorage.SetAsync("TipoD", perfil.TipoD ?? "");
                        await SecureStorage.SetAsync("Documento", perfil.Documento ?? "");
                        await SecureStorage.SetAsync("Correo", perfil.Correo ?? "");
                        await SecureStorage.SetAsync("Estado_Disponibilidad", perfil.Estado_Disponibilidad ?? "");
                        await SecureStorage.SetAsync("Aliado", perfil.Aliado.ToString());
                        await SecureStorage.SetAsync("Fecha_Nacimiento", perfil.Fecha_Nacimiento ?? "");
                        await SecureStorage.SetAsync("Medio_transporte", perfil.Medio_transporte ?? "");
                        await SecureStorage.SetAsync("NumeroP", perfil.NumeroP ?? "");
                        await SecureStorage.SetAsync("Celular", perfil.Celular ?? "");
                        await SecureStorage.SetAsync("Placa", perfil.Placa ?? "");
                        await SecureStorage.SetAsync("Sexo", perfil.Sexo ?? "");
                        await SecureStorage.SetAsync("UltimoAcceso", perfil.UltimoAcceso.ToString());
                        await SecureStorage.SetAsync("UsarGoogleAuthenticator", perfil.UsarGoogleAuthenticator.ToString());
                        await SecureStorage.SetAsync("NombreBanco", perfil.NombreBanco ?? "");
                        await SecureStorage.SetAsync("CuentaBancaria", perfil.CuentaBancaria ?? "");
                        await SecureStorage.SetAsync("TotalEntregas", perfil.TotalEntregas.ToString());
                        await SecureStorage.SetAsync("TotalNentregas", perfil.TotalNentregas.ToString());
                        await SecureStorage.SetAsync("FechaActualizacion", perfil.FechaActualizacion ?? "");
                        await SecureStorage.SetAsync("FechaActualizacionDocumentos", perfil.FechaActualizacionDocumentos ?? "");
                        await SecureStorage.SetAsync("FechaActualizacionFotoP", perfil.FechaActualizacionFotoP ?? "");
                        await SecureStorage.SetAsync("FechaCambioCorreo", perfil.FechaCambioCorreo ?? "");
                        await SecureStorage.SetAsync("FechaActualizacionCCuentaB", perfil.FechaActualizacionCCuentaB ?? "");
                        await SecureStorage.SetAsync("FotoPerfil", perfil.FotoPerfil ?? "");
                    }
                    return;
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Success, an error status and an exception all end the same way. A caller can
                // learn whether the load worked only by reading the stored keys.
                return;
            }
        }

        /// <summary>
        /// Actualizars the nombre.
        /// </summary>
        /// <param name="Nombre">El nombre.</param>
        public async Task<Respuesta> ActualizarNombre(string Token, string Nombre)
        {
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/ActualizaNombre";      
            // Sent as {"inputString":"<name>"}, the same body key that ActualizaCelular uses.
            var content1 = new { inputString = Nombre };
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    var peticion = new HttpRequestMessage(HttpMethod.Post, ruta);
                    peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    peticion.Content = new StringContent(JsonConvert.SerializeObject(content1), Encoding.UTF8, "application/json");
                    // Unlike ActualizaCelular, this method reports failures with text in Mensaje
                    // rather than a bare false.
                    var mensaje = await cliente.SendAsync(peticion);
                    if (mensaje.IsSuccessStatusCode)
                    {
                        var jsonString = await mensaje.Content.ReadAsStringAsync();
                        // On success the server's Respuesta is returned as received, a separate
                        // object from the shared field.
                        var resultado = JsonConvert.DeserializeObject<Respuesta>(jsonString);
                        return resultado;
                    }
                    else
                    {
                        // HttpStatusCode.ToString gives the status name, so a 404 reply yields
                        // "Error al actualizar los datos. Código:NotFound".
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código:" + mensaje.StatusCode.ToString();
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    // Covers network failures and a body that cannot be read as Respuesta. The
                    // exception's own message is appended to the fixed prefix.
                    Respuesta.Mensaje = $"Excepción al actualizar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

        /// <summary>
        /// Actualizar contraseña.
        /// </summary>
        /// <param name="ContraseA">Contraseña anterior.</param>
        /// <param name="Contraseña">Contraseña Nueva.</param>
        /// <param name="ContraseñaN">Se repite contraseña nueva.</param>
        public async Task<Respuesta> ActualizarContrase(string Token, string ContraseA, string Contraseña, string ContraseñaN)
        {
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/CambioContra";
            // The JSON keys are contraseA, contraseN and contraseNR, for the old password, the new
            // one and its repetition. The method passes both new values through without comparing
            // them.
            var Content = new
            {
                contraseA = ContraseA,
                contraseN = Contraseña,
                contraseNR = ContraseñaN
            };
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    var peticion = new HttpRequestMessage(HttpMethod.Post, ruta);
                    peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    peticion.Content = new StringContent(JsonConvert.SerializeObject(Content), Encoding.UTF8, "application/json");
                    var mensaje = await cliente.SendAsync(peticion);
                    if (mensaje.IsSuccessStatusCode)
                    {
                        var jsonString = await mensaje.Content.ReadAsStringAsync();
                        var resultado = JsonConvert.DeserializeObject<Respuesta>(jsonString);
                        return resultado;
                    }
                    else
                    {
                        // Same shared-field failure handling as ActualizarNombre.
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código:" + mensaje.StatusCode.ToString();
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = $"Excepción al actualizar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

        /// <summary>
        /// Validaro el coreo.
        /// </summary>
        public async Task<Respuesta> ValidarCorreo(string Token, string correo)
        {
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/CodigoCambioCorreo";
            // Posts only the address, under the key correo, with no code.
            var Content = new
            {
                correo = correo,
            };
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    var peticion = new HttpRequestMessage(HttpMethod.Post, ruta);
                    peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    peticion.Content = new StringContent(JsonConvert.SerializeObject(Content), Encoding.UTF8, "application/json");
                    var mensaje = await cliente.SendAsync(peticion);
                    if (mensaje.IsSuccessStatusCode)
                    {
                        var jsonString = await mensaje.Content.ReadAsStringAsync();
                        var resultado = JsonConvert.DeserializeObject<Respuesta>(jsonString);
                        return resultado;
                    }
                    else
                    {
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código:" + mensaje.StatusCode.ToString();
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = $"Excepción al actualizar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

        /// <summary>
        /// Actualizars el correo.
        /// </summary>
        /// <param name="Correo">El correo.</param>
        /// <param name="Codigo">El Codigo.</param>
        public async Task<Respuesta> ActualizarCorreo(string Token, string Correo, string Codigo)
        {
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/ActualizaCorreo";
            // The verification code travels under the key codigoV next to the new address. Both
            // are sent as given, without any check here.
            var Content = new
            {
                correo = Correo,
                codigoV= Codigo
            };
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    var peticion = new HttpRequestMessage(HttpMethod.Post, ruta);
                    peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    peticion.Content = new StringContent(JsonConvert.SerializeObject(Content), Encoding.UTF8, "application/json");
                    var mensaje = await cliente.SendAsync(peticion);
                    if (mensaje.IsSuccessStatusCode)
                    {
                        var jsonString = await mensaje.Content.ReadAsStringAsync();
                        var resultado = JsonConvert.DeserializeObject<Respuesta>(jsonString);
                        return resultado;
                    }
                    else
                    {
                        // As in the other update methods, this writes into the shared Respuesta
                        // field before returning it.
                        Respuesta.Mensaje = $"Error al actualizar los datos. Código:" + mensaje.StatusCode.ToString();
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = $"Excepción al actualizar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }

    }
}
