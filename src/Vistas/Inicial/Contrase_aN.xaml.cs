/*
 * Lets a user set a new password, typed twice, and sends it with a token received at construction
 * to the Login service's reset call. The click handler checks in order: new password missing,
 * confirmation missing, mismatch, then length and digits. Only when every check passes does it
 * call the service. Success shows a fading banner and then returns to the root page; failure shows
 * an error label and stays on the page.
 */
using EvmeTro.Servicios;
using static EvmeTro.Models.Login;

namespace EvmeTro.Vistas.Inicial;

public partial class ContraseñaN : ContentPage
{
    /// <summary>
    /// Holds the token passed in by the caller; it is sent unchanged with the new password on
    /// reset.
    /// </summary>
    string TokenF = "";

    public ContraseñaN(string Token)
    {
        TokenF = Token;
        InitializeComponent();
    }

    private async Task MostrarBanner(string mensaje, Color colorFondo)
    {
        Banner.BackgroundColor = colorFondo;
        BannerText.Text = mensaje;

        Banner.IsVisible = true;

        // Because each step is awaited, the caller is held for about 3.5 seconds: 250 ms fade in,
        // 3000 ms shown, 250 ms fade out.
        await Banner.FadeTo(1, 250, Easing.CubicIn);
        await Task.Delay(3000);
        await Banner.FadeTo(0, 250, Easing.CubicOut);

        Banner.IsVisible = false;
    }
    private async void btncambiarcontra_Clicked(object sender, EventArgs e)
    {

        int Longitud = 0;
        // Only null counts as missing; an empty string goes on to the later checks, where the
        // 8-character rule rejects it.
        if (txtcontraseñan.Text == null)
        {
            lbcontraseñan.Text = "Ingrese contraseña nueva";
            lbcontraseñanc.Text = "Confirme la contraseña nueva";
            lbcontraseñan.IsVisible = true;
            lbcontraseñanc.IsVisible = true;
        }
        else if (txtcontraseñanc.Text == null)
        {
            lbcontraseñanc.Text = "Confirme la contraseña nueva";
            lbcontraseñan.IsVisible = false;
            lbcontraseñanc.IsVisible = true;
        }
        else if (txtcontraseñan.Text != txtcontraseñanc.Text)
        {
            lbcontraseñan.IsVisible = false;
            lbcontraseñanc.Text = "Las contraseñas no son iguales";
        }
        else
        {
            string Texto = txtcontraseñanc.Text;
            // Counts digits with char.IsNumber, which accepts any Unicode numeric character. For
            // example, "abcdefg1" gives a count of 1.
            for (int i = 0; i < Texto.Length; i++)
            {
                if (char.IsNumber(Texto[i]))
                {
                    Longitud = Longitud + 1;
                }
            }

            // "abcdefg1" passes (length 8, one digit); "abcdefgh" fails because it has no digit.
            if (txtcontraseñanc.Text.Length < 8 | Longitud == 0)
            {
                Longitud = 0;
                lbcontraseñan.IsVisible = false;
                lbcontraseñanc.Text = "Las contraseñas deben de tener mínimo 8 caracteres y tener un número y un carácter especial";
                lbcontraseñanc.IsVisible = true;
            }
            else
            {
                lbcontraseñan.IsVisible = false;
                lbcontraseñanc.IsVisible = false;

                Login serv = new();
                Respuesta respuesta = await serv.ReestablecerContraseña(TokenF, txtcontraseñanc.Text);
                if (respuesta.Exito)
                {
                    await MostrarBanner($"{respuesta.Mensaje} 🔐", Colors.DarkGreen);
                    lbproceso.Text = respuesta.Mensaje;
                    lbproceso.IsVisible = true;
                    lbproceso.TextColor = Colors.Green;
                    // Runs only after the banner has faded.
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    lbproceso.Text = "Error de Token";
                    lbproceso.IsVisible = true;
                    lbproceso.TextColor = Colors.Red;
                }

            }

        }
    }
}
