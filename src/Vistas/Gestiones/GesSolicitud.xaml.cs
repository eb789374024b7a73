using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Gestiones;

public partial class GesSolicitud : ContentPage
{
    SolbeMex.ModeloDomi modelo;

    public GesSolicitud(SolbeMex.ModeloDomi modelo)
    {
        InitializeComponent();
        this.modelo = modelo;
    }
}
