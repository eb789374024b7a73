/*
 * Page whose two buttons navigate by Shell route names, which must match routes registered with
 * Shell.
 */
namespace EvmeTro.Vistas.Configuracion;

public partial class General : ContentPage
{
	public General()
	{
		InitializeComponent();
	}

    private async void btnconfiguraciones_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("ConfiguracionPage");
    }
    private async void btnsoporte_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("CentroAyuda");
    }
}
