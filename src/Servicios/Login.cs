/*
 * Wraps the account endpoints the app calls before a session exists: a local e-mail format check,
 * registration, the registration e-mail step, password recovery, code validation, password reset
 * and e-mail confirmation. Every network method serializes a small anonymous object or model to
 * JSON with Newtonsoft, posts it over its own HttpClient, and on a success status deserializes the
 * body into the result type. The methods share no state and need no call order among themselves.
 * No exception is caught here, so a failed connection reaches the caller.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace EvmeTro.Servicios
{
    public class Login
    {
        public static bool ComprobarFormatoEmail(string seMailAComprobar)
        {
            string expresion = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

            if (Regex.IsMatch(seMailAComprobar, expresion))
            {
                // The pattern is not anchored, so IsMatch alone would pass text that merely
                // contains an address. Removing every match and checking that nothing is left is
                // what rejects the extra characters.
                if (Regex.Replace(seMailAComprobar, expresion, string.Empty).Length == 0)
                {
                     return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// On a success status returns whatever the body deserializes to, and the nullable return
        /// type allows that to be null. Any other status yields a Respuesta with Exito false and
        /// the fixed text "Error", and the server's error body is never read.
        /// </summary>
        public async Task<Models.Login.Respuesta?> RegistrarUsuario(Models.Login.RegisterBindingModel RegisterBindingModel)
        {
            HttpClient cliente = new HttpClient();
            string? ruta = "https://api.evmetro.example/api/Account/Register";
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(RegisterBindingModel), Encoding.UTF8, "application/json");
            var mensaje = await cliente.PostAsync(ruta, content);

            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.Respuesta>(jsonString);
                return resultado;
            }
            else
            {
                return new Models.Login.Respuesta { Exito = false, Mensaje = $"Error" };
            }
        }
        /// <summary>
        /// Posts e-mail and password as a JSON body, never in the URL; a null argument is sent as an
        /// empty value.
        /// </summary>
        public async Task<Models.Login.LogeoRegistro> CorreoRegistro(string Correo, string Contrase)
        {
            // Starts as a default instance, which is what the caller gets back whenever the status
            // is not a success.
            Models.Login.LogeoRegistro resultado = new Models.Login.LogeoRegistro();
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/CorreoRegistro";
            HttpRequestMessage peticion = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(ruta),
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Correo = Correo ?? "", Contrase = Contrase ?? "" }), Encoding.UTF8, "application/json")
            };
            peticion.Headers.Add("Accept", "application/json");

            var cliente = new HttpClient();

            var mensaje = await cliente.SendAsync(peticion);
            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.LogeoRegistro>(jsonString);
            }
            return resultado;
        }
        /// <summary>
        /// Sends the address as a JSON property named correo, a name the anonymous type takes from
        /// the parameter. Failure handling matches RegistrarUsuario.
        /// </summary>
        public async Task<Models.Login.Respuesta?> RecuperarContraseña(string correo)
        {
            HttpClient cliente = new HttpClient();
            string? ruta = "https://api.evmetro.example/api/RecuperarContra";
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { correo }), Encoding.UTF8, "application/json");
            var mensaje = await cliente.PostAsync(ruta, content);

            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.Respuesta>(jsonString);
                return resultado;
            }
            else
            {
                return new Models.Login.Respuesta { Exito = false, Mensaje = $"Error" };
            }
        }
        /// <summary>
        /// Posts the code under the property name Codigo, and reads the reply the same way as
        /// RegistrarUsuario.
        /// </summary>
        public async Task<Models.Login.Respuesta?> ValidarCodigo(string Codigo)
        {
            HttpClient cliente = new HttpClient();
            string? ruta = "https://api.evmetro.example/api/ValidarCodigo";
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Codigo }), Encoding.UTF8, "application/json");
            var mensaje = await cliente.PostAsync(ruta, content);

            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.Respuesta>(jsonString);
                return resultado;
            }
            else
            {
                return new Models.Login.Respuesta { Exito = false, Mensaje = $"Error" };
            }
        }
        /// <summary>
        /// The JSON carries codigo and nuevaContra under exactly those names, so renaming either
        /// parameter changes the request body.
        /// </summary>
        public async Task<Models.Login.Respuesta?> ReestablecerContraseña(string codigo, string nuevaContra)
        {
            HttpClient cliente = new HttpClient();
            string? ruta = "https://api.evmetro.example/api/ProcesosIni/ReestablecerContra";
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { codigo, nuevaContra }), Encoding.UTF8, "application/json");
            var mensaje = await cliente.PostAsync(ruta, content);

            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.Respuesta>(jsonString);
                return resultado;
            }
            else
            {
                return new Models.Login.Respuesta { Exito = false, Mensaje = $"Error" };
            }
        }
        /// <summary>
        /// Same request and reply handling as ValidarCodigo, sent to a different endpoint.
        /// </summary>
        public async Task<Models.Login.Respuesta?> ConfirmaCorreo(string Codigo)
        {
            HttpClient cliente = new HttpClient();
            string? ruta = "https://api.evmetro.example/api/ValidarCodigoCorreo";
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Codigo }), Encoding.UTF8, "application/json");
            var mensaje = await cliente.PostAsync(ruta, content);

            if (mensaje.IsSuccessStatusCode)
            {
                var jsonString = await mensaje.Content.ReadAsStringAsync();
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Login.Respuesta>(jsonString);
                return resultado;
            }
            else
            {
                return new Models.Login.Respuesta { Exito = false, Mensaje = $"Error" };
            }
        }

    }
}
