/*
 * Lists the signed-in user's addresses and lets them add, edit or delete one. On construction it
 * reads a token from SecureStorage, fetches the addresses through Inscripcion and fills an
 * observable collection bound to the list. Swipe actions go to an edit route with the item's Id.
 * Deletion asks for confirmation, calls the service, then removes the item locally, so the list
 * updates without a reload. A loader overlay covers each service call.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Alerts;
using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Inicial;

public partial class Direcciones : ContentPage
{
    Inscripcion Ins = new Inscripcion();
    /// <summary>
    /// Cleared and refilled rather than replaced, so the list stays bound to this one collection
    /// and removals show up at once.
    /// </summary>
    ObservableCollection<Models.Direcciones> DireccionesLista = new ObservableCollection<Models.Direcciones>();

    public Direcciones()
	{
		InitializeComponent();

        // Carga is not awaited, so the constructor returns before loading finishes; failures are
        // reported by Carga's own catch.
        Carga();
    }

    public async Task Carga()
    {
        try
        {
            LoaderOverlay.IsVisible = true;
            string Token = await SecureStorage.GetAsync("TokenUser");
            var direcciones = await Ins.CargarDirecciones(Token);
            DireccionesLista.Clear();
            foreach (var direccion in direcciones)
                DireccionesLista.Add(direccion);

            ListaDirecciones.ItemsSource = DireccionesLista;
        }
        catch (Exception e)
        {
            await DisplayAlert("Error", $"No se pudieron cargar las direcciones: {e.Message}", "OK");
        }
        finally
        {
            LoaderOverlay.IsVisible = false;
        }
    }

    private async void OnAgregarDireccionClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("AgregarDireccion");
    }

    private async void OnEditarDireccionSwipe(object sender, EventArgs e)
    {
        var item = sender as SwipeItem;
        if (item?.BindingContext is Models.Direcciones direccion)
        {
            // The selected address's Id travels as a query parameter on the route.
            await Shell.Current.GoToAsync($"EditarDireccion?id={direccion.Id}");
        }
    }

    private async void OnEliminarDireccionSwipe(object sender, EventArgs e)
    {
        if ((sender as SwipeItem)?.BindingContext is not Models.Direcciones direccion)
            return;

        bool confirm = await DisplayAlert("Confirmar", "¿Deseas eliminar esta dirección?", "Sí", "No");
        if (!confirm)
            return;
        try
        {
            LoaderOverlay.IsVisible = true;
            string Token = await SecureStorage.GetAsync("TokenUser");
            var resultado = await Ins.EliminarDireccion(Token, direccion.Id);

            // Only an explicit Exito of true counts as success; a null result goes to the error
            // alert with a null message.
            if (resultado?.Exito == true)
            {
                DireccionesLista.Remove(direccion);
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var toast = CommunityToolkit.Maui.Alerts.Toast.Make("✅ Dirección eliminada correctamente", CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
                    await toast.Show();
                });
            }
            else
            {
                await DisplayAlert("Error al eliminar", resultado?.Mensaje, "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error al eliminar ", $"Error inesperado: {ex.Message}", "Ok");
        }
        finally
        {
            LoaderOverlay.IsVisible = false;
        }
    }

}
