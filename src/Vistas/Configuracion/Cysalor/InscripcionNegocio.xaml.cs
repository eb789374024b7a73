/*
 * MAUI page that only loads its XAML layout, with no other code-behind logic.
 */
using Microsoft.Maui.Controls;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InscripcionNegocio : ContentPage
{
	public InscripcionNegocio()
	{
		InitializeComponent();
	}
}
