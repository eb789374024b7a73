/*
 * A page whose three click handlers each await an alert with a fixed Spanish title and message,
 * loading and storing no data.
 */
using Microsoft.Maui.Controls;
using System;

namespace EvmeTro.Vistas.Inicial;

public partial class Domicilios : ContentPage
{
    public Domicilios()
    {
        // Builds the XAML-declared controls, so it must run before the page is shown.
        InitializeComponent();
    }

    /// <summary>
    /// Uses async void to match the event-handler signature.
    /// </summary>
    private async void OnPedidosCursoClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Pedidos en Curso", "Aquí se mostrarán los pedidos activos.", "OK");
    }

    private async void OnAsignarDomicilioClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Asignar Domicilio", "Aquí podrás asignar nuevas entregas.", "OK");
    }

    private async void OnHistorialClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Historial", "Aquí verás el historial de entregas completadas.", "OK");
    }
}
