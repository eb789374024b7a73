/*
 * Shows the stored user name and delivery counts in labels, then fills a history list with
 * requests fetched through a Domis instance using the stored token; a button animates before
 * opening the Carnet page.
 */
using EvmeTro.Servicios.Cysalor;
using System.Text.Json;

namespace EvmeTro.Vistas.Gestiones.Domiciliarios;

public partial class GestionesDomi : TabbedPage
{
    Domis ges= new Domis();
    public GestionesDomi()
	{
		InitializeComponent();
        Carga();
    }
    public async void Carga() {

        string? nombreUser = await SecureStorage.GetAsync("NombreUser");
        string? totalEntregas = await SecureStorage.GetAsync("TotalEntregas");
        string? nentregas = await SecureStorage.GetAsync("TotalNentregas");
        // If any of the three values is missing or empty, the labels stay unchanged and the
        // history never loads.
        if(!string.IsNullOrEmpty(nombreUser) && !string.IsNullOrEmpty(totalEntregas) && !string.IsNullOrEmpty(nentregas))
        {
            lbnombre.Text = nombreUser;
            lbdomientregados.Text = totalEntregas;
            lbdominoentregados.Text = nentregas;
            CargarSolicitudesSolbeMex();

        }
        
    }

    private async void CargarSolicitudesSolbeMex()
    {

        Lhistorial.ItemsSource =await ges.CargarHSolicitudesDomi(await SecureStorage.GetAsync("TokenUser"));

    }

    private async void btncarnet_Clicked(object sender, EventArgs e)
    {
        // Each fade takes 1000 ms, so navigation starts about two seconds after the click.
        await btncarnet.FadeTo(0,1000);
        await btncarnet.FadeTo(1,1000);
        await Navigation.PushAsync(new Carnet());

    }
}
