/*
 * Loads the signed-in user's notifications into a list and, when one is tapped, shows its title
 * and message in two alerts in turn, then clears the selection.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using EvmeTro.Models;
using EvmeTro.Servicios;

namespace EvmeTro.Vistas.Inicial
{
    public partial class NotificacionesPage : ContentPage
    {
        ServicioNotificaciones noti =  new ServicioNotificaciones();
        public NotificacionesPage()
        {
            InitializeComponent();
            // Not awaited, so the page appears before the list is filled.
            Carga();
        }

        public async void Carga()
        {
           // Null when no token is stored; it is passed on unchanged.
           string token = await SecureStorage.GetAsync("TokenUser");
           Lnotificaciones.ItemsSource =  await noti.NotificacionesUsuario(token);
        }


        private async void Lnotificaciones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var seleccion = e.CurrentSelection.FirstOrDefault();
            var notificacion = seleccion as NotificacionUsuarios;

            // Clearing the selection below fires this handler again with nothing selected; this
            // check skips that case.
            if (notificacion != null)
            {
                await Shell.Current.DisplayAlert(notificacion.Titulo, notificacion.Mensaje, "OK");
                await DisplayAlert("Hola como vas esperamos que muy bien", "Titulo: " + notificacion.Titulo + " Mensaje: " + notificacion.Mensaje, "Ok entiendo", "Cancelar");
                ((CollectionView)sender).SelectedItem = null;
            }
        }
    }

}
