/*
 * Fills the flyout header with the signed-in user's name, email, city and country, and handles the
 * flyout menu actions. On appearing, the profile is loaded first and the location is looked up
 * second. Both steps and the menu handlers share state only through SecureStorage keys such as
 * TokenUser, NombreUser, Correo, Rol, pais and ciudad. Menu items close the flyout and navigate by
 * route name, the suggestion item opens a mail composer, and logout clears storage and replaces
 * the shell with a fresh MainPage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvmeTro.Servicios;
using EvmeTro.Vistas.Configuracion;
using EvmeTro.Vistas.Inicial;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel;
using EvmeTro.Vistas.Gestiones.Administracion;

namespace EvmeTro
{

    public partial class AppShell : Shell
    {
        /// <summary>
        /// One profile service instance is kept for the shell's lifetime and is used by Cargafull.
        /// </summary>
        private Mperfil perfil = new Mperfil();

        public AppShell()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Cargafull();
            await ObtenerCiudadYPais();
        }

        private async Task ObtenerCiudadYPais()
        {
            try
            {
                // The prompt is shown only when permission is not already granted; any other
                // outcome stops here after an alert.
                var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert("Permiso requerido", "Se necesita acceso a la ubicación para continuar", "OK");
                    return;
                }

                // The position can come back null, and in that case the labels and storage are
                // left unchanged.
                var location = await Geolocation.GetLocationAsync();

                if (location != null)
                {
                    var placemarks = await Geocoding.GetPlacemarksAsync(location);
                    // Only the first placemark is used, and a null result list is treated the same
                    // as an empty one.
                    var placemark = placemarks?.FirstOrDefault();

                    if (placemark != null)
                    {
                        string pais = placemark.CountryName;
                        string ciudad = placemark.Locality;

                        // The country and city are stored before the labels are set, so other
                        // screens can read the last known location; a name the placemark lacks is
                        // stored empty.
                        await SecureStorage.SetAsync("pais", pais ?? "");
                        await SecureStorage.SetAsync("ciudad", ciudad ?? "");

                        ShellCiudad.Text = ciudad;
                        ShellPais.Text = pais;

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the permission, location or geocoding calls puts the message in
                // both labels and leaves the stored pais and ciudad as they were.
                ShellCiudad.Text = "Error al obtener la ubicación: " + ex.Message;
                ShellPais.Text = "Error al obtener la ubicación: " + ex.Message;
            }
        }


        public async Task Cargafull()
        {
            string TOKEN = await SecureStorage.GetAsync("TokenUser");
            // With no stored token, the header keeps whatever the XAML set, and no profile call is
            // made.
            if (!string.IsNullOrEmpty(TOKEN))
            {
                await perfil.CargaPerfil(TOKEN);
                // These keys are read only after CargaPerfil completes.
                string NombreUser = await SecureStorage.GetAsync("NombreUser");
                string Correo = await SecureStorage.GetAsync("Correo");
                // The email is shown only when a name is present, so a stored email without a name
                // is not displayed.
                if (!string.IsNullOrEmpty(NombreUser))
                {
                    ShellNombre.Text = NombreUser;
                    ShellCorreo.Text = Correo;
                }
            }
        }
        private async void OnNotificaciones(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;

            string rolUser = await SecureStorage.GetAsync("Rol");
            // The role check is an exact string match, so a missing role or any other value opens
            // the general notification center.
            if (rolUser == "Administrador")
            {
                await Shell.Current.GoToAsync("CentroNotificacionesAdmin");
            }
            else
            {
                await Shell.Current.GoToAsync("CentroNotificaciones");
            }
        }
        private async void OnConfiguracion(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync("Configurar");
        }

        private async void OnSugerencia(object sender, EventArgs e)
        {
            string NombreUser = await SecureStorage.GetAsync("NombreUser");
            // EscapeDataString percent-encodes the text, so a space becomes %20. A null name adds
            // nothing, which leaves the subject as "Sugerencia de ".
            var subject = Uri.EscapeDataString("Sugerencia de " + NombreUser);
            var emailTo = "sugerencias@telraria.example";
            var body = Uri.EscapeDataString("Hola, tengo la siguiente sugerencia:\n\n");

            string mailto = $"mailto:{emailTo}?subject={subject}&body={body}";

            try
            {
                await Launcher.Default.OpenAsync(mailto);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "No se pudo abrir la app de correo.", "OK");
            }
        }
        private async void OnSoporte(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync("CentroAyuda");
        }
        private async void OnPromociones(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync("Promociones");
        }

        private async void OnLogoutClicked(object sender, EventArgs e)
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("Cerrar sesión", "¿Estás seguro de que deseas cerrar sesión?", "Sí", "Cancelar");

            if (answer)
            {
                // This clears every stored key, including the token, so the next Cargafull finds
                // no token and skips loading the header.
                SecureStorage.RemoveAll();
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }
    }
}
