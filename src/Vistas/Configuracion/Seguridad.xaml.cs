/*
 * Settings page code-behind: one button pops this page off the navigation stack, and another
 * pushes a Privacidad page onto it.
 */
namespace EvmeTro.Vistas.Configuracion;

public partial class Seguridad : ContentPage
{
	public Seguridad()
	{
		InitializeComponent();
	}

    private void btnvolverlogin_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    private void btnprivacidad_Clicked(object sender, EventArgs e)
    {
        btnprivacidad.RelRotateTo(180, 1000);
        btnprivacidad.RelRotateTo(0, 1000);
        // Each tap pushes a newly built page instance.
        Navigation.PushAsync(new Configuracion.Privacidad.Privacidad());
    }
}
