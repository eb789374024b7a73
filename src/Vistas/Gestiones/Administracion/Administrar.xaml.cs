namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class Administrar : ContentPage
{
	private EvmeTro.Servicios.Sicat.Licencias licencia = new();
	private EvmeTro.Servicios.Sicat.Licencias.SuscripcionActual sus = new();
	public Administrar()
	{
		InitializeComponent();
	}

    private async void btnlicenciaelralix_Clicked(object sender, EventArgs e)
    {
		await btnlicenciaelralix.RotateYTo(180, 1000);
		string token = await SecureStorage.GetAsync("TokenUser");
		if (string.IsNullOrEmpty(token))
		{
			await DisplayAlert("Error", "No se encontró el token del usuario", "OK");
			await btnlicenciaelralix.RotateYTo(0, 1000);
		}
		else
		{
			// The button stays turned at 180 degrees until the subscription load returns; on a
			// missing token it is turned back after the error.
			sus = await licencia.CargarSuscripcionTalterix(token);
			await btnlicenciaelralix.RotateYTo(0, 1000);
			// The chosen company is stored before navigating so the subscription page can read
			// "EmpresaLicencia". "Elralix" and "Sylara" are the only values written here.
			await SecureStorage.SetAsync("EmpresaLicencia", $"Elralix");
			await Navigation.PushAsync(new SuscipcionSICAT(sus));
		}
    }

    private async void btnlicenciajham_Clicked(object sender, EventArgs e)
    {
		await btnlicenciajham.RotateYTo(180, 1000);
		string token = await SecureStorage.GetAsync("TokenUser");
		if (string.IsNullOrEmpty(token))
		{
			await DisplayAlert("Error", "No se encontró el token del usuario", "OK");
			await btnlicenciajham.RotateYTo(0, 1000);
		}
		else
		{
			sus = await licencia.CargarSuscripcionSylara(token);
			await btnlicenciajham.RotateYTo(0, 1000);
			await SecureStorage.SetAsync("EmpresaLicencia", $"Sylara");
			await Navigation.PushAsync(new SuscipcionSICAT(sus));
		}
    }

    private async void btnsolicitudesinsdomi_Clicked(object sender, EventArgs e)
    {
		await btnsolicitudesinsdomi.RotateYTo(180, 1000);
		// Both turns are awaited, so navigation waits about two seconds.
		await btnsolicitudesinsdomi.RotateYTo(0, 1000);
		await Navigation.PushAsync(new Solicitudes());
    }
}
