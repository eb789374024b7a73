/*
 * Content page with no logic; its layout is defined in XAML.
 */
namespace EvmeTro.Vistas.Gestiones.Domiciliarios;

public partial class Carnet : ContentPage
{
	public Carnet()
	{
		// Builds the XAML controls; named elements are unusable before this.
		InitializeComponent();
	}
}
