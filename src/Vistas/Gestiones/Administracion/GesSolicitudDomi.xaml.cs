/*
 * Fills this page's labels from the request record shared through Solicitudes.NavigationData.Data,
 * then, after the reviewer acknowledges an alert, navigates on to the secondary-data route.
 */
using EvmeTro.Servicios.Cysalor;
using static EvmeTro.Servicios.Cysalor.Admin;
using Plugin.Maui.Audio;

namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class GesSolicitudDomi : ContentPage
{
	string Id = string.Empty;
	public GesSolicitudDomi()
	{
		InitializeComponent();

		// When the shared data is null or of another type, the pattern match fails, so the labels
		// keep their XAML values and Id stays empty.
		if(Solicitudes.NavigationData.Data is SolicitudesDomiciliario data)
        {
			lbnombre.Text = data.Dperfil.NombreCompleto;
            lbpais.Text = data.Dperfil.Pais;
            lbciudad.Text = data.Dperfil.Ciudad;
            lbdireccion.Text = data.Dperfil.Direccion;
            lbdocumento.Text = data.Dperfil.Documento;
			Id = data.Dperfil.Id;
        }
	}

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        await DisplayAlert("Continuaremos con la informacion secundaria o complementaria", "Confirma toda la información manejando el protocolo establecido.", "Ok entiendo");
        // The awaited alert runs first, so navigation happens only after it is dismissed.
        await Shell.Current.GoToAsync("DatosSecundariosDomi");
    }
}
