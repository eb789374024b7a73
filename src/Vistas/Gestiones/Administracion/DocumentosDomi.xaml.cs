/*
 * Shows the documents of the record passed through Solicitudes.NavigationData.Data, opens a tapped
 * document in ZoomDocu, and activates that record through Admin.ActivarDomi using the stored user
 * token. The constructor copies the record's Id into a field, which is later sent to ActivarDomi.
 */
namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class DocumentosDomi : ContentPage
{
    /// <summary>
    /// Stays empty when the navigation data is missing or of another type, and is then sent to
    /// ActivarDomi unchanged.
    /// </summary>
    string Id = string.Empty;
    public DocumentosDomi()
	{
		InitializeComponent();

        // The as cast gives null for any other type, which leaves the label and list unfilled.
        var data = Solicitudes.NavigationData.Data as Servicios.Cysalor.Admin.SolicitudesDomiciliario;
        if (data != null)
        {
            Id = data.Dperfil.Id;
            lbmediot.Text = data.Dperfil.Medio_transporte;
            Ldocumentos.ItemsSource = data.DocumentosDs;
        }
    }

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

    private async void ImageCell_Tapped(object sender, EventArgs e)
    {
        var data = (Servicios.Cysalor.Admin.DocumentosD)Ldocumentos.SelectedItem;
        Servicios.Cysalor.Admin.SolicitudesDomi ppp = new();
        ppp.Id = data.Id;
        ppp.Nombre = data.Nombre;
        // The document's Filename is passed to ZoomDocu as the Imagen value.
        ppp.Imagen = data.Filename;
        await Navigation.PushAsync(new ZoomDocu(ppp));
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        // The alert has only one button, so it informs but cannot cancel the activation.
        await DisplayAlert("Se activará domiciliario", "Confirmación de activación. Se notificará a las partes interesadas.", "Ok perfecto");
        var tokenUser = await SecureStorage.GetAsync("TokenUser");
        if (string.IsNullOrEmpty(tokenUser))
        {
            await DisplayAlert("Error", "Token de usuario no disponible.", "Cerrar");
            return;
        }
        Servicios.Cysalor.Admin consulta = new();
        var estadosD = await consulta.ActivarDomi(tokenUser, Id);
        if (estadosD)
        {
            // The banner runs about four seconds (500 + 3000 + 500 ms) before a new AppShell
            // replaces the main page and its navigation stack.
            await MostrarBanner("Cargando...", Colors.LightBlue);
            Application.Current.MainPage = new AppShell();
        }
        else
        {
            await DisplayAlert("Error", "No se pudo activar el domiciliario.", "Cerrar");
        }
    }
}
