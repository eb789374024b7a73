/*
 * Login screen for the app. On construction it asks for notification permission on Android 13 and
 * later. Its buttons animate before navigating to registration or password recovery. The sign-in
 * button checks the fields, checks the email format with Login.ComprobarFormatoEmail, then calls
 * Logeo. Logeo posts the credentials as JSON, saves the returned token in SecureStorage under
 * "TokenUser" and swaps the app root to AppShell. Every outcome is reported through lbrespuesta.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using EvmeTro.Servicios;
using EvmeTro.Vistas.Inicial;
using System.Net.Mail;
using Newtonsoft.Json.Linq;

namespace EvmeTro
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shape of the JSON body of a successful HTTP reply; Logeo reads only exito and token from
        /// it.
        /// </summary>
        public class LoginResponse
        {
            public bool exito { get; set; }
            public required string token { get; set; }
            public required string usuario { get; set; }
        }

        /// <summary>
        /// Starts false, so the first toggle reveals the password and the next one masks it again.
        /// </summary>
        bool isPasswordVisible = false;

        public MainPage()
        {
            InitializeComponent();
            RequestNotificationPermissionAsync();
           
        }

        private async void RequestNotificationPermissionAsync()
        {
            // Only Android 13 and later have a runtime notification permission to request; other
            // platforms skip the prompt entirely.
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
            {
                var status = await Permissions.RequestAsync<Permissions.PostNotifications>();


                // A denial only shows an alert; the request is not repeated, and the constructor
                // never waits for this async void method.
                if (status != PermissionStatus.Granted)
                {
                    await DisplayAlert("Permiso requerido", "Por favor habilita las notificaciones para recibir alertas importantes.", "OK");
                }
            }
        }

        private async void btnregistrarse_Clicked(object sender, EventArgs e)
        {
            await btnregistrarse.ScaleTo(20, 100); // agranda el botón
            await btnregistrarse.ScaleTo(1, 100);
            await Navigation.PushAsync(new Registro());
        }

        private async void btnolcontraseña_Clicked(object sender, EventArgs e)
        {
            await btnolcontraseña.RotateTo(100, 500); // rota 360°
            await btnolcontraseña.RotateTo(360, 500);
            await Navigation.PushAsync(new RecuperarContraseña());
        }

        private async void btniniciar_Clicked(object sender, EventArgs e)
        {
            // The fade out and back in takes about two seconds, and validation waits until it
            // ends.
            await btniniciar.FadeTo(0, 1000);
            await btniniciar.FadeTo(1, 1000);
            // Null and empty text both count as a missing email; the single | evaluates both
            // comparisons.
            if (txtcorreo.Text == "" | txtcorreo.Text == null)
            {
                lbcorreo.Text = "¿Cual es el correo?";
                lbcorreo.IsVisible = true;
            }
            else
            {
                lbcorreo.IsVisible = false;
            }
            if (txtcontraseña.Text == "" | txtcontraseña.Text == null)
            {
                lbcontraseña.Text = "¿Cual es la contraseña?";
                lbcontraseña.IsVisible = true;
            }
            else
            {
                lbcontraseña.IsVisible = false;
                // The format check runs only when a password is present; ?? "" passes an empty
                // string instead of null when the email field is null.
                if (Login.ComprobarFormatoEmail(txtcorreo.Text ?? "")==false)
                {
                    lbrespuesta.Text = "Ingrese un formato de correo valido...";
                    lbrespuesta.IsVisible = true;
                }
                else
                {
                    await Logeo();
                    await btniniciar.FadeTo(0, 1000);
                    await btniniciar.FadeTo(1, 1000);
                }
            }          
        }

        public async Task Logeo()
        {
            var url = "https://api.example/api/Account/login";

            // A new client is created for each attempt and disposed when the using block ends.
            using (HttpClient cliente = new HttpClient())
            {
                var datos = new
                {
                    correo = txtcorreo.Text,
                    password = txtcontraseña.Text
                };

                // The loading message stays visible until one of the outcomes below replaces or
                // hides it.
                lbrespuesta.Text = "Cargando...";
                lbrespuesta.IsVisible = true;
                lbrespuesta.TextColor = Colors.DarkGreen;

                var jsonContent = new StringContent(JsonConvert.SerializeObject(datos), System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response;
                try
                {
                    response = await cliente.PostAsync(url, jsonContent);
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    lbrespuesta.IsVisible = true;
                    lbrespuesta.TextColor = Colors.Red;
                    lbrespuesta.Text = "Error de conexión con el servidor";
                    return;
                }

                // A non-success status shows the connection message, so the wrong-password text
                // can only appear for a 2xx reply whose exito is false.
                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    LoginResponse loginResponse;
                    try
                    {
                        loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseData);
                    }
                    catch (JsonException)
                    {
                        lbrespuesta.IsVisible = true;
                        lbrespuesta.TextColor = Colors.Red;
                        lbrespuesta.Text = "Error de conexión con el servidor";
                        return;
                    }

                    // A null result, such as a body of "null", is treated like rejected
                    // credentials.
                    if (loginResponse != null && loginResponse.exito)
                    {
                        // The token is saved before the root page changes.
                        await SecureStorage.SetAsync("TokenUser", loginResponse.token);

                        // Replacing the whole root page removes this page and its navigation
                        // stack.
                        Application.Current.MainPage = new AppShell();

                        lbrespuesta.IsVisible = false;
                        txtcorreo.Text = "";
                        txtcontraseña.Text = "";
                    }
                    else
                    {
                        lbrespuesta.IsVisible = true;
                        lbrespuesta.TextColor = Colors.Red;
                        lbrespuesta.Text = "Usuario o contraseña incorrecta";
                    }
                }
                else
                {
                    lbrespuesta.IsVisible = true;
                    lbrespuesta.TextColor = Colors.Red;
                    lbrespuesta.Text = "Error de conexión con el servidor";
                }
            }
        }

        private async void btncamaraprueba_Clicked(object sender, EventArgs e)
        {
            
        }

        private void btnTogglePassword_Clicked(object sender, EventArgs e)
        {
            isPasswordVisible = !isPasswordVisible;
            // The entry is masked whenever the flag is false.
            txtcontraseña.IsPassword = !isPasswordVisible;

            // cambiar el ícono según el estado
            if (btnTogglePassword.Source is FontImageSource fontSource)
            {
                fontSource.Glyph = isPasswordVisible ? "\uf06e" : "\uf070"; // ojo abierto o cerrado
            }
        }
    }
}
