/*
 * A page whose button click spins that button half a turn about its vertical axis and back, then
 * pushes a Solicitudes page onto the navigation stack.
 */
using System;
using Microsoft.Maui.Controls;

namespace EvmeTro.Vistas.Gestiones.Administracion
{
    public partial class Verificar : Microsoft.Maui.Controls.ContentPage
    {
        public Verificar()
        {
            InitializeComponent();

        }

        private async void btnsolicitudesinsdomi_Clicked(object sender, EventArgs e)
        {
            // Each turn lasts 1000 ms, and awaiting both holds navigation until the button faces
            // front again.
            await btnsolicitudesinsdomi.RotateYTo(180, 1000);
            await btnsolicitudesinsdomi.RotateYTo(0, 1000);
            await Navigation.PushAsync(new Solicitudes());
        }
    }
}
