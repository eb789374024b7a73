/*
 * Page code for changing a phone number: the save handler checks the entry, reads the token stored
 * under TokenUser, sends both to Mperfil.ActualizaCelular, reports the outcome in lbproceso, and
 * on success pushes the index page.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using EvmeTro.Vistas.Inicial;
using EvmeTro.Servicios;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class ActualizarCelular : ContentPage
{
	private readonly Mperfil Procesos = new Mperfil();
    public ActualizarCelular()
	{
		InitializeComponent();
	}

    private async void btnguadarinfo_Clicked(object sender, EventArgs e)
    {
        // Both empty and null text count as missing, and then no request is made; text of only
        // spaces still passes.
        if (txtcelular.Text == "" | txtcelular.Text == null)
        {
            lbproceso.Text = "¿Cuál es el número celular?";
            lbproceso.TextColor = Colors.Red;
        }
        else
        {
            string tokenpass = await SecureStorage.GetAsync("TokenUser");

            bool respuesta = await Procesos.ActualizaCelular(tokenpass, txtcelular.Text);

            if (respuesta)
            {
                lbproceso.TextColor = Colors.Green;
                lbproceso.Text = "Se actualizo la información correctamente";
                NavegaIndex();

            }
            else
            {
                // The color is not reset, so it keeps whatever an earlier attempt set.
                lbproceso.Text = "Error al guardar";
            }

        }
    }

    public void NavegaIndex() {
        // This pushes Index on top, so this page stays below it on the stack.
        this.Navigation.PushAsync(new Inicial.Index());
    }

    private void btnvolverlogin_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
