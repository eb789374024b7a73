/*
 * Page with three click handlers, each showing a fixed informational alert about trips, drivers or
 * vehicles; they share no state.
 */
namespace EvmeTro.Vistas.Inicial
{
    public partial class Transportes : ContentPage
    {
        public Transportes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only calls the base implementation, so appearing adds nothing beyond ContentPage's
        /// behavior.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The awaited alert keeps this handler running until the user taps OK.
        /// </summary>
        private async void OnVerViajesClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Viajes", "Aquí se mostrarán los viajes disponibles.", "OK");
        }

        private async void OnConductoresClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Conductores", "Aquí podrás gestionar tus conductores.", "OK");
        }

        private async void OnVehiculosClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Vehículos", "Aquí se gestionan los vehículos y documentos.", "OK");
        }
    }
}
