/*
 * MAUI page built from its XAML layout whose continue button pushes a new InfoDomiFinal page onto
 * the navigation stack.
 */
using Microsoft.Maui.Controls;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InscripcionDomi : ContentPage
{
	public InscripcionDomi()
	{
		InitializeComponent();
	}

        private void btncontinuar_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new InfoDomiFinal());
        }
}
