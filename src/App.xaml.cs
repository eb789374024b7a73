/*
 * Startup code that shows a spinner page, forces the light theme and registers the Shell routes,
 * then checks a token kept in SecureStorage in the background. If the token exists and its JWT
 * "exp" claim is still in the future, the root page becomes AppShell and the initial notifications
 * are started. Otherwise the stored token is cleared and MainPage is shown inside a
 * NavigationPage. Each resume restarts the alert scheduler.
 */
using EvmeTro.Servicios;
using EvmeTro.Vistas;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Gestiones.Administracion;
using EvmeTro.Vistas.Inicial;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Text.Json;
using System.Text;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;  // Para enum AppTheme
using System.Net.WebSockets;

namespace EvmeTro
{
    public partial class App : Application
    {


        public static InAppBanner BannerGlobal { get; set; }


        /// <summary>
        /// Only used once the stored token has been accepted.
        /// </summary>
        ServicioNotificaciones Notificaciones = new ServicioNotificaciones();

        public App()
        {
            InitializeComponent();

            // This placeholder is needed because VerificaLoginAsync is not awaited. The
            // constructor returns before the token check finishes, so the spinner stays on screen
            // until MainPage is replaced.
            MainPage = new ContentPage
            {
                Content = new ActivityIndicator { IsRunning = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }
            };
            // Overrides the device theme setting for the whole app.
            Microsoft.Maui.Controls.Application.Current.UserAppTheme = AppTheme.Light;


            // Routes are registered before any shell exists, so navigation by these names works as
            // soon as AppShell is shown.
            Routing.RegisterRoute("AppShell", typeof(AppShell));

            // Register the route to the new page
            Routing.RegisterRoute("Index", typeof(EvmeTro.Vistas.Inicial.Index));

            // Register the route to the new page
            Routing.RegisterRoute("CentroNotificaciones", typeof(NotificacionesPage));

            Routing.RegisterRoute("CentroNotificacionesAdmin", typeof(CentroNotificacionesAdmin));

            Routing.RegisterRoute("Promociones", typeof(Promociones));

            Routing.RegisterRoute("ConfiguracionPage", typeof(EvmeTro.Vistas.Configuracion.Configurar));

            Routing.RegisterRoute("CentroAyuda", typeof(CentroAyuda));

            Routing.RegisterRoute("DigiUsuario", typeof(DigiUsuario));

            Routing.RegisterRoute("DigiUsuarioEdita", typeof(DigiUsuarioEdita));

            Routing.RegisterRoute("UltimosD", typeof(UltimosD));

            Routing.RegisterRoute("ActualizaUsuario", typeof(EvmeTro.Vistas.Configuracion.ActualizaUsuario));

            Routing.RegisterRoute("DigitalizacionDomiConductor", typeof(DigitalizacionDomiConductor));

            Routing.RegisterRoute("AgregarDireccion", typeof(AgregarDireccion));

            Routing.RegisterRoute("EditarDireccion", typeof(EditarDireccion));

            Routing.RegisterRoute("Direcciones", typeof(Direcciones));

            Routing.RegisterRoute("GesSolicitudDomi", typeof(GesSolicitudDomi));

            Routing.RegisterRoute("DatosSecundariosDomi", typeof(DatosSecundariosDomi));

            Routing.RegisterRoute("DocumentosDomi", typeof(DocumentosDomi));


            // Fire-and-forget call whose errors are handled inside the method.
            VerificaLoginAsync();
        }

        private async void VerificaLoginAsync()
        {
            try
            {
                string token = await SecureStorage.GetAsync("TokenUser");

                // A missing token, an empty token or an expired token all fall through to the
                // reset below.
                if (!string.IsNullOrEmpty(token) && !TokenExpirado(token))
                {
                    MainPage = new AppShell();
                    Notificaciones.NotificacionesIniciales();
                    return;
                }

                // Writing an empty string makes the next launch fail the IsNullOrEmpty check as
                // well.
                await SecureStorage.SetAsync("TokenUser", string.Empty);
                MainPage = new NavigationPage(new MainPage());
            }
            catch (Exception ex)
            {
                // Any exception, including a failed SecureStorage read, lands on the same page but
                // leaves the stored token as it was.
                MainPage = new NavigationPage(new MainPage());
            }
        }


        /// <summary>
        /// Posts the local alerts that fell due while the app was in the background.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            AlertScheduler.Iniciar();
        }

        private bool TokenExpirado(string token)
        {
            try
            {
                // A JWT has three dot-separated parts, and only the middle part, the payload, is
                // read.
                var parts = token.Split('.');
                if (parts.Length != 3) return true;

                // Decodificar payload (2da parte del token)
                var payload = parts[1]
                    .PadRight(parts[1].Length + (4 - parts[1].Length % 4) % 4, '=') // Padding en Base64
                    .Replace('-', '+')
                    .Replace('_', '/');

                // The payload is base64url without padding, so it is padded to a multiple of four
                // first. For example, length 10 gives (4-2)%4=2, so two '=' are added to make 12,
                // while length 8 gets none.
                var bytes = Convert.FromBase64String(payload);
                var json = Encoding.UTF8.GetString(bytes);
                var doc = JsonDocument.Parse(json).RootElement;

                // "exp" is in seconds since the Unix epoch. A missing or non-integer claim throws,
                // and the catch then reports the token as expired.
                var exp = doc.GetProperty("exp").GetInt64();
                var expDate = DateTimeOffset.FromUnixTimeSeconds(exp).UtcDateTime;

                // A token whose expiry equals the current instant already counts as expired.
                return DateTime.UtcNow >= expDate;
            }
            catch
            {
                // Cualquier error se considera token inválido
                return true;
            }
        }
    }
}
