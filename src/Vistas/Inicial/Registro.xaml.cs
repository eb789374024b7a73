/*
 * Registration page: the button handler checks the form fields in a fixed order and stops at the
 * first failure, showing a red banner. Once every check passes, it sends the data through
 * Login.RegistrarUsuario. On success it saves the password, email and phone in SecureStorage and
 * opens the confirmation page. Every banner is awaited, so the handler only moves on after each
 * message has faded in, stayed up and faded out.
 */
using static EvmeTro.Models.Login;
using EvmeTro.Servicios;
using System.Threading.Tasks;

namespace EvmeTro.Vistas.Inicial;

public partial class Registro : ContentPage
{
	public Registro()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Each call takes about four seconds: a 500 ms fade in, 3000 ms on screen and a 500 ms fade
    /// out. Opacity is set to 0 before the banner is made visible so every fade starts from
    /// transparent.
    /// </summary>
    private async Task MostrarBanner(string mensaje, Color color)
    {
        BannerText.Text = mensaje;
        Banner.BackgroundColor = color;
        Banner.Opacity = 0;
        Banner.IsVisible = true;

        await Banner.FadeTo(1, 500);

        await Task.Delay(3000);

        await Banner.FadeTo(0, 500);
        Banner.IsVisible = false;
    }
    private async void btnregistrarse_Clicked(object sender, EventArgs e)
    {
        bool validaciones = true;
        int longitudNumeros = 0;


        Login login = new();
        // Fading the button out and back in takes two seconds on every tap before any field is
        // checked.
        await btnregistrarse.FadeTo(0, 1000); // ocultar
        await btnregistrarse.FadeTo(1, 1000); // mostrar


        if (string.IsNullOrWhiteSpace(txtnombrecompleto.Text))
        {
            await MostrarBanner("¿Cuál es su nombre?", Colors.Red);
            
            validaciones = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(txtcorreo.Text))
        {
            await MostrarBanner("¿Cuál es el correo?", Colors.Red);
            validaciones = false;
            return;
        }

        if (Login.ComprobarFormatoEmail(txtcorreo.Text) == false)
        {
            await MostrarBanner("No es un correo válido", Colors.Red);
            validaciones = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(txtcelular.Text))
        {
            await MostrarBanner("¿Cuál es el celular?", Colors.Red);
            validaciones = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(txtcontraseña.Text) || string.IsNullOrWhiteSpace(txtconfirmacontraseña.Text))
        {
            await MostrarBanner("¿Cuál es la contraseña?",Colors.Red);
            validaciones = false;
            return;
        }

        if (txtcontraseña.Text != txtconfirmacontraseña.Text)
        {
            await MostrarBanner("Las contraseñas no son iguales", Colors.Red);
            validaciones = false;
            return;
        }

        // Recorrer cada carácter de la cadena
        string pass = txtconfirmacontraseña.Text;
        // char.IsNumber accepts any Unicode numeric character, not only 0 to 9.
        for (int i = 0; i < pass.Length; i++)
        {
            // Verificar si el carácter es un número
            if (char.IsNumber(pass[i]))
            {
                longitudNumeros++; // Contar el número
            }
        }

        // This reads as (longitudNumeros > 0) == false, so it rejects a password with no digit.
        // For example, "abcdefgh" has 8 characters but 0 digits and is rejected, while "abcdefg1"
        // passes. Only length and digit count are checked here.
        if(txtconfirmacontraseña.Text.Length < 8 || longitudNumeros > 0 == false)
        {
            await MostrarBanner("La contraseña debe tener mínimo 8 caracteres, un número y un carácter especial", Colors.Red);
            validaciones = false;
            return;
        }
        if (validaciones == true)
        {
            RegisterBindingModel model = new RegisterBindingModel
            {
                NombreCompleto = txtnombrecompleto.Text,
                Email = txtcorreo.Text,
                Celular = txtcelular.Text,
                Password = txtcontraseña.Text,
                ConfirmPassword = txtconfirmacontraseña.Text
            };
            Respuesta respuesta = await login.RegistrarUsuario(model);
            // Exito alone picks the branch, and Mensaje is shown in either case.
            if (respuesta.Exito == true)
            {
                await MostrarBanner("Cargando...", Colors.Red);
                await btnregistrarse.FadeTo(0, 1000); // ocultar
                await btnregistrarse.FadeTo(1, 1000); // mostrar

                // The values are stored under the keys "Contraseña", "Correo" and "Celular".
                await SecureStorage.SetAsync("Contraseña", model.Password);
                await SecureStorage.SetAsync("Correo", model.Email);
                await SecureStorage.SetAsync("Celular", model.Celular);
                await MostrarBanner(respuesta.Mensaje, Colors.DarkGreen);
                // The page is pushed only after the success banner has finished, so the message is
                // seen first.
                await Navigation.PushAsync(new Confir());
            }
            else
            {
                // On failure the page stays open with the fields filled in, so the user can
                // correct them and tap again.
                await MostrarBanner("Error: " + respuesta.Mensaje + " ?", Colors.Red);
            }            
        }
    }
}
