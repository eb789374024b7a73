/*
 * Settings menu page where each button plays an animation and then pushes its subpage (General or
 * Seguridad) onto the navigation stack.
 */
using Microsoft.Maui.Storage;

namespace EvmeTro.Vistas.Configuracion;

public partial class Configurar : ContentPage
{
	public Configurar()
	{
		InitializeComponent();
	}

    private async void btngeneral_Clicked(object sender, EventArgs e)
    {
        // Each await completes before the next starts, so navigation begins only after both
        // one-second animation steps finish.
        await btngeneral.FadeTo(0, 1000);
        await btngeneral.FadeTo(1, 1000);
        await Navigation.PushAsync(new General());


    }
    private async void btnseguridad_Clicked(object sender, EventArgs e)
    {
        
        await btnseguridad.RotateXTo(180, 1000);
        await btnseguridad.RotateXTo(0, 1000);
        await Navigation.PushAsync(new Seguridad());
       
    }
}
