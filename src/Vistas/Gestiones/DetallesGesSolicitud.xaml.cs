using Microsoft.Maui.ApplicationModel;
using EvmeTro.Servicios.Cysalor;
using static EvmeTro.Servicios.Cysalor.SolbeMex;
using static EvmeTro.Servicios.Utilidades.Extenciones;

namespace EvmeTro.Vistas.Gestiones;

public partial class DetallesGesSolicitud : ContentPage
{
    int idlv;
    SolbeMex Store = new SolbeMex();
    string Mapa = string.Empty;

    public DetallesGesSolicitud(ListaVentas lista)
    {
        InitializeComponent();

        this.idlv = lista.id;
    }

    private async void btnmaps_Clicked(object sender, EventArgs e)
    {
        // Mapa starts empty, so clicking before a location is set does nothing.
        if (!string.IsNullOrEmpty(Mapa))
        {
            // Mapa must be an absolute URI; a relative or malformed string makes the Uri
            // constructor throw inside this async void handler.
            await Launcher.OpenAsync(new Uri(Mapa));
        }
    }
}
