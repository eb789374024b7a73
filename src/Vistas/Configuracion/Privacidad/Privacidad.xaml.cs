/*
 * Privacy settings menu. Each of its three buttons plays a two-step animation, then pushes its own
 * page onto the navigation stack once both steps finish.
 */
namespace EvmeTro.Vistas.Configuracion.Privacidad;

public partial class Privacidad : ContentPage
{
	public Privacidad()
	{
		InitializeComponent();
	}

    private async void btnnumerop_Clicked(object sender, EventArgs e)
    {
        // Each step lasts 1000 ms, so navigation waits about two seconds.
        await btnnumerop.FadeTo(0, 1000);
        await btnnumerop.FadeTo(1, 1000);
        await Navigation.PushAsync(new NumeroP());
    }

    private async void btntips_Clicked(object sender, EventArgs e)
    {
        await btntips.RelRotateTo(360, 1000);
        await btntips.RelRotateTo(0, 1000);
        await Navigation.PushAsync(new Tips());
    }

    private async void btnemergencias_Clicked(object sender, EventArgs e)
    {
        // Grows the button to thirty times its size, then shrinks it back.
        await btnemergencias.ScaleTo(30, 1000);
        await btnemergencias.ScaleTo(1, 1000);
        await Navigation.PushAsync(new Emergencias());
    }
}
