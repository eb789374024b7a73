/*
 * Admin notifications page: on creation it reads the stored user token, fetches admin
 * notifications with it and binds them to the list; tapping an item shows its title and message.
 */
namespace EvmeTro.Vistas.Inicial;

public partial class CentroNotificacionesAdmin : ContentPage
{
	Servicios.ServicioNotificaciones noti = new();
	public CentroNotificacionesAdmin()
	{
		InitializeComponent();
		// Carga is async void and not awaited, so the constructor returns before the list is
		// filled.
		Carga();
	}

    public async void Carga()
    {
		string token = await SecureStorage.GetAsync("TokenUser");
		LnotificacionesAdmin.ItemsSource = await noti.NotificacionesAdmin(token);
    }

    private async void LnotificacionesAdmin_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
		var notificacion = e.CurrentSelection.FirstOrDefault() as Models.Notificaciones;
		await DisplayAlert(notificacion.Titulo, notificacion.Mensaje, "ok");
	}
}
