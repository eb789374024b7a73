/*
 * Talks to a notifications web API with a bearer token and raises local reminders. Two list calls
 * post to the same endpoint and read the reply either as admin or as user notification records,
 * and AgregarNotificacion posts a new one. NotificacionesIniciales ties them together: it reads
 * stored flags and the token from SecureStorage and fetches the user's list. For each missing-data
 * case not yet on that list it schedules an alert, shows a banner and then registers the
 * notification on the server. The Respuesta field is shared by the methods and holds the message
 * of the most recent failure.
 */
using EvmeTro.Models;
using Newtonsoft.Json;
using static EvmeTro.Models.Login;
using EvmeTro.Vistas.Inicial;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;
using Plugin.Vibrate;
namespace EvmeTro.Servicios
{
    public class ServicioNotificaciones
    {
        /// <summary>
        /// Shared failure record: error paths overwrite Mensaje and Exito here, and
        /// AgregarNotificacion returns this same instance on failure, so a caller holding an
        /// earlier failure result sees it change when a later call fails.
        /// </summary>
        private Respuesta Respuesta = new Respuesta();
        /// <summary>
        /// Returns the deserialized list on a success status, or null on a failure status or on any
        /// exception, leaving the reason in the Respuesta field. The request carries no body, only
        /// the bearer header.
        /// </summary>
        public async Task<List<Notificaciones>> NotificacionesAdmin(string Token)
        {
            string url = "https://api.transportes.example/api/Notificaciones/ListadoNotificaciones";
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    HttpRequestMessage mensaje = new HttpRequestMessage(HttpMethod.Post, url);
                    mensaje.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    HttpResponseMessage respuesta = await cliente.SendAsync(mensaje);

                    if (respuesta.IsSuccessStatusCode)
                    {
                        string json = await respuesta.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<Notificaciones>>(json);
                    }
                    else
                    {
                        Respuesta.Mensaje = "Error al carga información:" + respuesta.StatusCode;
                        Respuesta.Exito = false;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = "Excepción al cargar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return null;
                }
            }
        }
        /// <summary>
        /// Same request as NotificacionesAdmin, but the JSON is read as NotificacionUsuarios;
        /// NotificacionesIniciales relies on its null-on-failure result.
        /// </summary>
        public async Task<List<NotificacionUsuarios>> NotificacionesUsuario(string Token)
        {
            string url = "https://api.transportes.example/api/Notificaciones/ListadoNotificaciones";
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    HttpRequestMessage mensaje = new HttpRequestMessage(HttpMethod.Post, url);
                    mensaje.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    HttpResponseMessage respuesta = await cliente.SendAsync(mensaje);

                    if (respuesta.IsSuccessStatusCode)
                    {
                        string json = await respuesta.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<NotificacionUsuarios>>(json);
                    }
                    else
                    {
                        Respuesta.Mensaje = "Error al carga información:" + respuesta.StatusCode;
                        Respuesta.Exito = false;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = "Excepción al cargar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return null;
                }
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. The two checks
        /// below run one after the other, and each waits for its popup before posting.
        /// </summary>
        public async void NotificacionesIniciales()
        {           
            string FechaActualizacion = await SecureStorage.GetAsync("FechaActualizacion");
            string FechaActualizacionDocumentos = await SecureStorage.GetAsync("FechaActualizacionDocumentos");
            string Token = await SecureStorage.GetAsync("TokenUser");
            // A null from the fetch becomes an empty list, so after a failed fetch each check
            // whose flag is missing finds no match and raises its warning.
            var Listadon = await NotificacionesUsuario(Token) ?? new List<NotificacionUsuarios>();
            // A missing or empty FechaActualizacion marks the complementary data as never updated.
            // The non-short-circuit | evaluates both sides, which is harmless here because
            // comparing a null string with == does not throw.
            if (FechaActualizacion == null | FechaActualizacion =="")
            {
                int contar = 0;
                foreach (var item in Listadon)
                {
                    // The title matched here is the same one AgregarNotificacion posts below, so
                    // once that notification is on the server's list the warning is not repeated.
                    if (item.Titulo== "Información complementaria")
                    { contar++; }
                }
                if (contar == 0)
                {
                    // The local alert fires ten seconds from now and carries the same route that
                    // the banner button opens.
                    AlertScheduler.AgregarAlerta(new MNotificaciones
                    {
                        Titulo = "Falta información complementaria",
                        Mensaje = "Esta información es esencial para la seguridad de todos.",
                        FechaAlerta = DateTime.Now.AddSeconds(10),
                        RutaInterna = "//Perfil/UltimosD"
                    });
                    var popup = new InAppBannerPopup("Falta información complementaria", "Esta información es esencial para la seguridad de todos.", "icono3.png", "Completar información", async () =>await Shell.Current.GoToAsync("//Perfil/UltimosD"), "alerta.wav", Colors.White);
                    await Application.Current.MainPage.ShowPopupAsync(popup);
                    // Runs only after ShowPopupAsync completes. Newtonsoft serializes the one-day
                    // TimeSpan as "1.00:00:00" in the Repetir field.
                    await AgregarNotificacion(Token, "Información complementaria", "⚠️ Información urgente requerida. Faltan datos complementarios esenciales. Por tu seguridad y la de todos, completa esta información inmediatamente.", "Alerta", "Alta", "//Perfil/UltimosD",TimeSpan.FromDays(1));
                }
              
            }
            // Same pattern for the document digitization flag, with its own title and route. Both
            // blocks can fire in one call, showing two popups in sequence.
            if (FechaActualizacionDocumentos == null | FechaActualizacionDocumentos == "")
            {
                int contar = 0;
                foreach (var item in Listadon)
                {
                    if (item.Titulo == "Información complementaria digitalización")
                    { contar++; }
                }
                if (contar == 0)
                {
                    AlertScheduler.AgregarAlerta(new MNotificaciones
                    {
                        Titulo = "Falta digitalizar información complementaria",
                        Mensaje = "Esta información es esencial para la seguridad de todos.",
                        FechaAlerta = DateTime.Now.AddSeconds(10),
                        RutaInterna = "//Perfil/DigiUsuarioEdita"
                    });
                    var popup = new InAppBannerPopup("Falta digitalizar información complementaria", "Esta información es esencial para la seguridad de todos.", "icono3.png", "Completar digitalización", async () => await Shell.Current.GoToAsync("//Perfil/DigiUsuarioEdita"), "alerta.wav", Colors.White);
                    await Application.Current.MainPage.ShowPopupAsync(popup);
                    await AgregarNotificacion(Token, "Información complementaria digitalización", "⚠️ Información urgente requerida. Faltan datos complementarios esenciales. Por tu seguridad y la de todos, completa esta información inmediatamente.", "Alerta", "Alta", "//Perfil/DigiUsuarioEdita", TimeSpan.FromDays(1));
                }
             
            }
        }
        /// <summary>
        /// Serializes an anonymous object, so the JSON property names match the parameter names
        /// exactly. On a success status it returns the server's Respuesta; otherwise it returns the
        /// shared field, filled with the status code or the exception message.
        /// </summary>
        public async Task<Respuesta> AgregarNotificacion(string Token, string Titulo, string Mensaje, string Tipo, string Importancia, string RutaDestino, TimeSpan Repetir)
        {
            string url = "https://api.transportes.example/api/Notificaciones/ActualizaNotifica";
            var NNotifi = new
            {
                Titulo = Titulo,
                Mensaje = Mensaje,
                Tipo = Tipo,
                Importancia = Importancia,
                RutaDestino = RutaDestino,
                Repetir = Repetir
            };
            using (HttpClient cliente = new HttpClient())
            {
                try
                {
                    HttpRequestMessage mensaje = new HttpRequestMessage(HttpMethod.Post, url);
                    mensaje.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                    mensaje.Content = new StringContent(JsonConvert.SerializeObject(NNotifi), Encoding.UTF8, "application/json");
                    HttpResponseMessage respuesta = await cliente.SendAsync(mensaje);

                    if (respuesta.IsSuccessStatusCode)
                    {
                        string json = await respuesta.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<Models.Login.Respuesta>(json);
                    }
                    else
                    {
                        Respuesta.Mensaje = "Error al actualizar los datos. Código:" + respuesta.StatusCode;
                        Respuesta.Exito = false;
                        return Respuesta;
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.Mensaje = "Excepción al actualizar datos: " + ex.Message;
                    Respuesta.Exito = false;
                    return Respuesta;
                }
            }
        }
        /// <summary>
        /// Schedules one fixed alert ten seconds ahead with no route, and shows a fixed banner
        /// whose button navigates to //Transportes.
        /// </summary>
        public async void Notificaciones()
        {

            AlertScheduler.AgregarAlerta(new MNotificaciones
            {
                Titulo = "SOAT vence en 15 días",
                Mensaje = "Recuerda renovar el SOAT del vehículo ABC123.",
                FechaAlerta = DateTime.Now.AddSeconds(10)
            });
            var popup = new InAppBannerPopup("Conductor ha llegado", "Tu conductor Juan está esperándote.", "icono3.png", "📍 Ver ubicación yaa", async () =>await Shell.Current.GoToAsync("//Transportes"), "alerta.wav", Colors.White);
            await Application.Current.MainPage.ShowPopupAsync(popup);
        }
    }
}
