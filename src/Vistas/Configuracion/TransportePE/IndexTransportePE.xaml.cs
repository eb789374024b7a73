/*
 * Menu page: one button pushes an EmpresasAliadas page onto the navigation stack, and the other
 * only shows an under-construction alert.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;


namespace EvmeTro.Vistas.Configuracion.TransportePE;

public partial class IndexTransportePE : ContentPage
{
	public IndexTransportePE()
	{
		InitializeComponent();
	}

    private void btnempresasaliadas_Clicked(object sender, EventArgs e)
    {
        // Pushing works only when this page is hosted in a NavigationPage or Shell.
        Navigation.PushAsync(new EmpresasAliadas());
    }

    private void btnotrasempresas_Clicked(object sender, EventArgs e)
    {
        DisplayAlert("Implementando el modulo", "Nos encontramos trabajando en este módulo en breve se podrá usar", "Tendré paciencia");
    }
}
