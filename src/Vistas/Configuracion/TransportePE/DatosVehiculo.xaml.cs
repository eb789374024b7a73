/*
 * Page code-behind that only loads its XAML layout and adds no logic.
 */
namespace EvmeTro.Vistas.Configuracion.TransportePE;

public partial class DatosVehiculo : ContentPage
{
    public DatosVehiculo()
    {
        InitializeComponent();
    }
}
