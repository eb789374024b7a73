/*
 * Runs a two-step email change. The first button checks the address, enforces a 30-day gap since
 * the last change recorded in SecureStorage, and asks Mperfil to send a code. On success it swaps
 * the form to the code entry. The second button sends the address and code. On success it saves
 * the new email and change date and rebuilds the shell. Both handlers read the session token from
 * the "TokenUser" key.
 */
using static EvmeTro.Models.Login;
using EvmeTro.Servicios;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class ActualizarCorreo : ContentPage
{
    // Servicio para actualizar los datos del perfil
    readonly Mperfil mp = new();
    public ActualizarCorreo()
	{
		InitializeComponent();
    }
    /// <summary>
    /// Fades in, holds three seconds, then fades out, so each awaited call delays the caller's next
    /// step by about four seconds.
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

    private async void btnActualizarCorreo_Clicked(object sender, EventArgs e)
    {
        string nuevoCorreo = txtCorreo.Text?.Trim();
        string token = await SecureStorage.GetAsync("TokenUser");

        // Only rejects blank input or a missing '@'; no other format check is made.
        if (string.IsNullOrWhiteSpace(nuevoCorreo) || !nuevoCorreo.Contains("@"))
        {
            await MostrarBanner("Por favor, ingrese un correo válido.", Colors.Red);
            return;
        }

        var fechaCambioStr = await SecureStorage.GetAsync("FechaCambioCorreo");
        DateTime ultimaFecha;

        // With no stored date, or one that fails to parse, the 30-day check is skipped and the
        // code is requested directly in the outer else branch.
        if (DateTime.TryParse(fechaCambioStr, out ultimaFecha))
        {
            var diasTranscurridos = (DateTime.Now - ultimaFecha).TotalDays;
            if (diasTranscurridos < 30)
            {
                // The elapsed days are truncated: 12.7 days gives 12, so the banner reports 18
                // days left.
                int diasRestantes = 30 - (int)diasTranscurridos;
                await MostrarBanner($"Solo puedes actualizar tu correo cada 30 días.\nFaltan {diasRestantes} días.", Colors.OrangeRed);
                return;
            }
            else
            {
                await MostrarBanner("Código enviado al nuevo correo.", Colors.Green);
                // This request starts only after the preceding banner has fully faded out.
                var data = await mp.ValidarCorreo(token, nuevoCorreo);
                if(data.Exito)
                {
                    txtCodigo.IsVisible = true;
                    btnvalidacodigoco.IsVisible = true;
                    await MostrarBanner("Código enviado a: " + nuevoCorreo, Colors.DarkGreen);
                    // Hiding the entry keeps its Text, which the second handler reads back as the
                    // target address.
                    txtCorreo.IsVisible = false;
                    btnActualizarCorreo.IsVisible = false;
                }
                else
                {
                    await MostrarBanner("Error al enviar el código ", Colors.Red);
                }
            }

        }
        else
        {
            await MostrarBanner("Enviando código al nuevo correo...", Colors.Green);

            Respuesta respuesta = await mp.ValidarCorreo(token, nuevoCorreo);

            if (respuesta.Exito)
            {
                txtCodigo.IsVisible = true;
                btnvalidacodigoco.IsVisible = true;
                await MostrarBanner("Código enviado a: " + nuevoCorreo, Colors.DarkGreen);
                txtCorreo.IsVisible = false;
                btnActualizarCorreo.IsVisible = false;
            }
            else
            {
                await MostrarBanner(respuesta.Mensaje, Colors.Red);
            }
        }
    }

    private async void btnvalidacodigoco_Clicked(object sender, EventArgs e)
    {
        string nuevoCorreo = txtCorreo.Text?.Trim();
        string token = await SecureStorage.GetAsync("TokenUser");

        if (string.IsNullOrWhiteSpace(nuevoCorreo) || !nuevoCorreo.Contains("@"))
        {
            await MostrarBanner("Por favor, ingrese un correo válido.", Colors.Red);
            return;
        }
        else if(txtCodigo.Text == "" | txtCodigo.Text == null)
        {
            await MostrarBanner("Por favor, ingrese un código válido.", Colors.Red);
            return;
        }
        else
        {
            await MostrarBanner("Actualizando Correo...", Colors.Green);

            Respuesta respuesta = await mp.ActualizarCorreo(token, nuevoCorreo, txtCodigo.Text);

            if (respuesta.Exito)
            {
                await MostrarBanner("Correo actualizado correctamente.", Colors.DarkGreen);

                await SecureStorage.SetAsync("Correo", nuevoCorreo);
                // Written with the current culture's format, which the TryParse in the first
                // handler reads back to enforce the 30-day wait.
                await SecureStorage.SetAsync("FechaCambioCorreo", DateTime.Now.ToString());

                // Replacing MainPage discards this page and its navigation stack.
                Application.Current.MainPage = new AppShell();
            }
            else
            {
                await MostrarBanner(respuesta.Mensaje, Colors.Red);
            }
        }
    }
}
