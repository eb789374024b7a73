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
        Carga();
    }

    /// <summary>
    /// Runs from the constructor without being awaited: the item is loaded again from the server
    /// and its labels, map link and pickup QR are filled when it arrives.
    /// </summary>
    public async void Carga()
    {
        string token = await SecureStorage.GetAsync("TokenUser");
        var lista = await Store.CargarEstado(token, idlv);
        if (lista != null)
        {
            lbnombrep.Text = lista.NombreP;
            lbcantidad.Text = lista.Cantidad.ToString();
            if (!string.IsNullOrEmpty(lista.UbicacionR))
            {
                lbubicacionr.Text = lista.UbicacionR;
                lbubicacionrecogida.IsVisible = true;
            }
            lbestadop.Text = lista.Cancelado ? "Cancelado" : lista.Entregado ? "Entregado" : "Por entregar";
            Mapa = lista.Mapa ?? string.Empty;
            QR.Source = GenerarQR(lista.id.ToString());
        }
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
