/*
 * Tips page that does nothing beyond loading its XAML layout.
 */
namespace EvmeTro.Vistas.Configuracion.Privacidad;

public partial class Tips : ContentPage
{
	public Tips()
	{
		InitializeComponent();
	}
}
