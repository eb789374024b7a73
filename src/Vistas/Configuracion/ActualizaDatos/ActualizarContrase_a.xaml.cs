/*
 * Lets a signed-in user change their password. The save handler checks the three entry fields in
 * order and requires the new value to match its confirmation, be at least 8 characters long and
 * contain a digit. It then sends the stored token and all three values through the profile model.
 * Every outcome is reported through one fading banner, and the toggle handlers each switch one
 * field between hidden and shown text.
 */
using static EvmeTro.Models.Login;
using EvmeTro.Servicios;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class ActualizarContraseña : ContentPage
{
    Mperfil perfil = new Mperfil();

    /// <summary>
    /// Counts the digits in the new password during a save attempt; as a field it is reset to 0 on
    /// the failure paths.
    /// </summary>
    int Longitud = 0;

    bool isPasswordActualVisible;
    bool isPasswordNuevaVisible;
    bool isPasswordConfirmaVisible;

    public ActualizarContraseña()
	{
        InitializeComponent();
	}

    /// <summary>
    /// The banner stays for about four seconds: a 500 ms fade-in, a 3 s hold and a 500 ms fade-out.
    /// Callers await it, so the handler pauses until the banner is hidden.
    /// </summary>
    private async Task MostrarBanner(string mensaje, Color color)
    {
        BannerText.Text = mensaje;
        Banner.BackgroundColor = color;
        Banner.Opacity = 0;
        Banner.IsVisible = true;

        await Banner.FadeTo(1, 500); // Animación de aparición
        await Task.Delay(3000); // Mostrar por 3 segundos
        await Banner.FadeTo(0, 500); // Animación de desaparición
        Banner.IsVisible = false;
    }

    private async void btnguadarinfo_Clicked(object sender, EventArgs e)
    {

        // Only the first failing check is reported, and a null or empty current password stops
        // here.
        if (txtcontraseñaa.Text == null | txtcontraseñaa.Text == "")
        {
            await MostrarBanner("Ingrese contraseña actual", Colors.Red);
        }
        else if (txtcontraseñan.Text == null | txtcontraseñan.Text == "")
        {
            await MostrarBanner("Ingrese contraseña nueva", Colors.Red);
        }
        else if (txtcontraseñanc.Text == null | txtcontraseñanc.Text == "")
        {
            await MostrarBanner("Confirme la contraseña nueva", Colors.Red);
        }
        else if (txtcontraseñan.Text != txtcontraseñanc.Text)
        {
            await MostrarBanner("Las contraseñas no son iguales", Colors.Red);
        }
        else
        {
            string contraseñaaa = txtcontraseñanc.Text;

            for (int i = 0; i < contraseñaaa.Length; i++)
            {
                if (char.IsNumber(contraseñaaa[i]))
                {
                    Longitud++;
                }
            }

            // For example, "abcdefg1" passes, while "abcdefgh" gives a count of 0 and is rejected.
            if (txtcontraseñanc.Text.Length < 8 | Longitud == 0)
            {
                Longitud = 0;
                await MostrarBanner("Las contraseñas deben de tener mínimo 8 caracteres y tener un número y un carácter especial", Colors.Red);
            }
            else
            {
                await MostrarBanner("Cargando...", Colors.Red);

                // The awaited loading banner has already faded out before the token is read.
                var TokenUser = await SecureStorage.GetAsync("TokenUser");

                Respuesta respuesta = await perfil.ActualizarContrase(TokenUser, txtcontraseñaa.Text, txtcontraseñan.Text, txtcontraseñanc.Text);

                if (respuesta.Exito == true)
                {
                    await MostrarBanner("Contraseña actualizada correctamente", Colors.DarkGreen);
                    // Clearing secure storage drops the token. Replacing MainPage leaves no back
                    // stack leading to this page.
                    SecureStorage.RemoveAll();
                    App.Current.MainPage = new NavigationPage(new MainPage());
                }
                else
                {
                    Longitud = 0;
                    await MostrarBanner(respuesta.Mensaje, Colors.Red);
                }
            }
        }
    }

    private void btnvolverlogin_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    private void btnTogglePasswordActual_Clicked(object sender, EventArgs e)
    {
        // IsPassword is always the inverse of the flag. The glyph changes only when the button's
        // Source is a FontImageSource.
        isPasswordActualVisible = !isPasswordActualVisible;
        txtcontraseñaa.IsPassword = !isPasswordActualVisible;

        if (btnTogglePasswordActual.Source is FontImageSource fontImageSource)
        {
            fontImageSource.Glyph = isPasswordActualVisible ? "\uF06E" : "\uF070";
        }
    }

    private void btnTogglePasswordNueva_Clicked(object sender, EventArgs e)
    {
        isPasswordNuevaVisible = !isPasswordNuevaVisible;
        txtcontraseñan.IsPassword = !isPasswordNuevaVisible;

        if (btnTogglePasswordNueva.Source is FontImageSource fontImageSource)
        {
            fontImageSource.Glyph = isPasswordNuevaVisible ? "\uF06E" : "\uF070";
        }
    }

    private void btnTogglePasswordConfirma_Clicked(object sender, EventArgs e)
    {
        isPasswordConfirmaVisible = !isPasswordConfirmaVisible;
        txtcontraseñanc.IsPassword = !isPasswordConfirmaVisible;

        if (btnTogglePasswordConfirma.Source is FontImageSource fontImageSource)
        {
            fontImageSource.Glyph = isPasswordConfirmaVisible ? "\uF06E" : "\uF070";
        }
    }
}
