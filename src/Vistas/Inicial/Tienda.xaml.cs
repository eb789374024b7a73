namespace EvmeTro.Vistas.Inicial
{
    public partial class Tienda : ContentPage
    {
        public Tienda()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance, so the page fades in each time it is shown.
            this.Opacity = 0; // Ocultar inicialmente

            await Task.Delay(100); // pequeño delay para esperar rendering
            await this.FadeTo(1, 300); // muestra la vista
        }

        // Al finalizar navegación, desplazarse al top
        private async void MiWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Runs after every page load, so each navigation returns to the top.
            await Task.Delay(500); // espera que cargue completamente el contenido
            await MiWebView.EvaluateJavaScriptAsync("window.scrollTo(0, 0);");
        }

        private async void OnAddToCartClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Carrito", "Producto agregado al carrito", "OK");
        }
    }
}
