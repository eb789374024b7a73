/*
 * Page with no behavior beyond loading its XAML-defined layout.
 */
namespace EvmeTro.Vistas.Configuracion.TransportePE;

public partial class PerfilEmpresaA : ContentPage
{
	public PerfilEmpresaA()
	{
		InitializeComponent();
	}
}
