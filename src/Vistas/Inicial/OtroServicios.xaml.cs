/*
 * Page that fades in each time it appears and scrolls its web view back to the top after every
 * navigation.
 */
namespace EvmeTro.Vistas.Inicial;

public partial class OtroServicios : ContentPage
{
	public OtroServicios()
	{
		InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Animación de entrada
        this.Opacity = 0;
        // Opacity stays zero during this pause, then rises to one over 300 ms.
        await Task.Delay(100);
        await this.FadeTo(1, 300);
    }
    private async void MiWebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        await Task.Delay(500);
        // Pasar al inicio de la página
        await MiWebView.EvaluateJavaScriptAsync("window.scrollTo(0, 0);");
    }
}
