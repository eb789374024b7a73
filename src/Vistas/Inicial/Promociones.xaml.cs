/*
 * Shows the Promociones page, built entirely from its XAML markup.
 */
namespace EvmeTro.Vistas.Inicial;

public partial class Promociones : ContentPage
{
    public Promociones()
    {
        InitializeComponent();
    }
}
