/*
 * Lists the user's banks and records the one they pick. Each time the page appears it reads the
 * stored user token, loads banks through the service, removes repeated names and binds them to the
 * list. An empty result shows a notice and closes the page. Tapping a bank stores its name and id,
 * sends the name to the service, and opens the next page only if that update succeeds.
 */
using EvmeTro.Servicios.Cysalor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using static EvmeTro.Servicios.Cysalor.Inscripcion;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Platform;
using System.CodeDom.Compiler;


namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InfoBancaNombre : ContentPage
{
    ObservableCollection<Bancos> _listaFinal;
    Servicios.Cysalor.Inscripcion lg = new Servicios.Cysalor.Inscripcion();


    public InfoBancaNombre()
	{
		InitializeComponent();

    }
    protected override async void OnAppearing()
    {
        // Not awaited, so the page shows before loading finishes; it reruns on every return to
        // this page.
        CargarBancos();
    }
    public async void CargarBancos()
    {
        string usuario = await SecureStorage.GetAsync("TokenUser");
        if (!String.IsNullOrEmpty(usuario))
        {
            List<Bancos> solicitudes = await lg.CargarBancos(usuario);

            if (solicitudes == null || !solicitudes.Any())
            {
                await DisplayAlert("Aviso", "No se encontraron solicitudes.", "OK");
                await Navigation.PopAsync();
            }
            else
            {

                // DistinctBy keeps the first bank for each name, so three entries where two share
                // a name give two rows, and each row keeps the Id of its first entry.
                _listaFinal = new ObservableCollection<Bancos>(solicitudes.DistinctBy(x => x.Nombre));
                Lbancos.ItemsSource = _listaFinal;
            }
        }
        else
        {
            await DisplayAlert("Error", "No se ha encontrado el token de usuario.", "OK");
            return;
        }

    }

    private async void ImageCell_Tapped(object sender, EventArgs e)
    {
        Servicios.Cysalor.Inscripcion inscripcion = new Servicios.Cysalor.Inscripcion();
        Bancos banco = (Bancos)Lbancos.SelectedItem;
        // The name and id are stored before the update call, so they stay stored even when the
        // update fails.
        await SecureStorage.SetAsync("NombreBanco", banco.Nombre);
        await SecureStorage.SetAsync("Idnombrebanco", banco.Id.ToString());
        string user = await SecureStorage.GetAsync("TokenUser");
        if (!String.IsNullOrEmpty(user))
        {
            bool resultado = await inscripcion.ActualizaBanco(user, banco.Nombre);
            if (resultado)
            {
                 await Navigation.PushAsync(new InfoBanca());
            }
            else
            {
                await DisplayAlert("Error", "Al actualizar el nombre del banco", "OK");
                return;
            }

        }
        else
        {
            await DisplayAlert("Error", "No se ha encontrado el token de usuario.", "OK");
            return;
        }
    }
}
