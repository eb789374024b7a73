/*
 * MAUI page built from its XAML layout; its back button returns to the previous page on the
 * navigation stack.
 */
using Microsoft.Maui.Controls;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class Informes : ContentPage
{
	public Informes()
	{
		InitializeComponent();
	}

        private void btnvolverlogin_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler exits before the pop completes.
            Navigation.PopAsync();
        }

        private void btnviajes_Clicked(object sender, EventArgs e)
        {
        }
}
