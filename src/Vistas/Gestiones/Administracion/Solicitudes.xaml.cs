/*
 * Fetches a list of requests through Admin using the stored TokenUser token and binds it to the
 * list, showing an alert and leaving the page when none come back. Tapping an entry loads that
 * request by its Id, stores it in the static NavigationData, then routes to GesSolicitudDomi.
 */
using EvmeTro.Servicios.Cysalor;
using System.Collections.ObjectModel;

namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class Solicitudes : ContentPage
{
    public ObservableCollection<string> Items { get; set; }
    private Admin admin = new Admin();

    public Solicitudes()
	{
        InitializeComponent();
        // Not awaited, so the constructor returns first and the list fills in later.
        CargaSolicitudes();
    }

    public async void CargaSolicitudes()
    {
        var token = await SecureStorage.GetAsync("TokenUser");
        var items = await admin.CargarSolicitudesDomi(token);

        if (items == null || !items.Any())
        {
            await DisplayAlert("Aviso", "No se encontraron solicitudes.", "OK");
            await Navigation.PopAsync();
        }
        else
        {
            Lsolicitudes.ItemsSource = items;
        }
    }




    private async void ImageCell_Tapped(object sender, EventArgs e)
    {
        EvmeTro.Servicios.Cysalor.Admin.SolicitudesDomi? solicitudes = (EvmeTro.Servicios.Cysalor.Admin.SolicitudesDomi)Lsolicitudes.SelectedItem;

        var token = await SecureStorage.GetAsync("TokenUser");

        // Stored before navigating so the target page finds the data already in place.
        NavigationData.Data = await admin.CargarSolicitudDomi(token, solicitudes.Id.ToString());

        await Shell.Current.GoToAsync("GesSolicitudDomi");
    }

    public static class NavigationData
    {
        public static object Data { get; set; }
    }

}
