
/*
 * Page whose continue button, once clicked, uses Shell to navigate to the
 * DigitalizacionDomiConductor route.
 */
namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class PreDigitaliza : ContentPage
{
	public PreDigitaliza()
	{
		InitializeComponent();

    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("DigitalizacionDomiConductor");
    }


}
