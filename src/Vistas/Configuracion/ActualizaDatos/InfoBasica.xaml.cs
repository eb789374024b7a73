/*
 * Lets the user change their name. The save handler checks the text box, then sends the name with
 * the token from secure storage to the profile service. On success it stores the name locally,
 * shows a green banner and returns to the previous page. On failure it shows the service's message
 * in red.
 */
namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class InfoBasica : ContentPage
{
    private Servicios.Mperfil lg = new Servicios.Mperfil();
    public InfoBasica()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The banner stays up about four seconds: 0.5 s fading in, 3 s held, 0.5 s fading out. Callers
    /// that await it pause for that whole time.
    /// </summary>
    private async Task MostrarBanner(string mensaje, Color color)
    {
        BannerText.Text = mensaje;
        Banner.BackgroundColor = color;
        Banner.Opacity = 0;
        Banner.IsVisible = true;

        await Banner.FadeTo(1, 500); // Aparece
        await Task.Delay(3000);      // Espera 3s
        await Banner.FadeTo(0, 500); // Desaparece
        Banner.IsVisible = false;
    }
    

    private void btnvolverlogin_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// Runs on the UI thread; each await keeps the page live, so the button is disabled while an
    /// update is pending and enabled again only when it fails.
    /// </summary>
    private async void btnguadarinfo_Clicked(object sender, EventArgs e)
    {
        // Only empty or null text is rejected. A name made only of spaces gets through.
        if (txtnombreuser.Text == "" | txtnombreuser.Text==null)
        {
            await MostrarBanner("¿Cual es el nombre?", Colors.Red);
        }
        else
        {
            btnguadarinfo.IsEnabled = false;
            string getToken = await SecureStorage.GetAsync("TokenUser");
            Models.Login.Respuesta result = await lg.ActualizarNombre(getToken,txtnombreuser.Text);
            if (result.Exito)
            {
                // NombreC is not awaited, so the name may still be saving when the banner starts.
                NombreC();
                await MostrarBanner(result.Mensaje, Colors.DarkGreen);
                // The page closes only after the banner has finished.
                await Navigation.PopAsync();
            }
            else
            {
                btnguadarinfo.IsEnabled = true;
                await MostrarBanner(result.Mensaje, Colors.Red);
            }
        }
    }

    public async void NombreC()
    {
        await SecureStorage.SetAsync("NombreUser", txtnombreuser.Text);
    }

    public void NavegaIndex()
    {
        Navigation.PushAsync(new Inicial.Index());
    }
}
