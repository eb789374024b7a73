/*
 * Shows the list of allied companies and opens a company profile. The constructor starts loading
 * the list with the user token read from secure storage. Tapping an entry shows a reminder alert
 * with the company name and, once it is dismissed, pushes the profile page.
 */
using EvmeTro.Servicios;
using System.Collections.ObjectModel;
using static EvmeTro.Servicios.TransportePublicoE;

namespace EvmeTro.Vistas.Configuracion.TransportePE;

public partial class EmpresasAliadas : ContentPage
{
    public ObservableCollection<string> Items { get; set; }
    public ObservableCollection<string> URL { get; set; }

    TransportePublicoE pE = new TransportePublicoE();
    public EmpresasAliadas()
	{
		InitializeComponent();
		// The call is not awaited, so the page appears before the list is filled.
		CargaEmpresas();
	}

    public async void CargaEmpresas()
    {
        var token = await SecureStorage.GetAsync("TokenUser");
        LempresasA.ItemsSource = await pE.CargarEmpresas(token);
    }

    public void PerfilEmpresa()
    {
        Navigation.PushAsync(new PerfilEmpresaA());
    }


    private async void ImageCell_Tapped(object sender, EventArgs e)
    {
        var Empresa = (Empresas)LempresasA.SelectedItem;
        string Nombre = Empresa.Nombre;
        await DisplayAlert(Nombre, "Recuerde que debe estar al día con TODAS las obligaciones administrativas y legales", "Comprendo");
        // This runs only after the alert is closed, because the alert is awaited.
        PerfilEmpresa();
    }
}
