/*
 * Each time the page appears, it turns the device location into a country and city, shows them in
 * two labels and saves them in SecureStorage under "pais" and "ciudad". The continue button reads
 * the labels to confirm the lookup succeeded. It then sends the stored token, country and city
 * through Ins. On success it picks the next page from stored keys. The labels act as state shared
 * between the lookup and the button handler.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using EvmeTro.Servicios.Cysalor;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using System.Linq;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InfoDomi : ContentPage
{
    /// <summary>
    /// One instance, used only by the continue handler to send country and city.
    /// </summary>
    Servicios.Cysalor.Inscripcion Ins = new Servicios.Cysalor.Inscripcion();

    public InfoDomi()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Runs on every appearance, so coming back to this page repeats the permission request and
    /// lookup, overwriting labels and stored values.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ObtenerCiudadYPais();
    }

    private async Task ObtenerCiudadYPais()
    {
        try
        {
            // Verificar si tiene permisos
            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            // On refusal the labels are left unchanged, so the continue check still decides from
            // their current text.
            if (status != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Permiso requerido", "Se necesita acceso a la ubicación para continuar", "OK");
                return;
            }

            // Obtiene la ubicación actual
            var location = await Geolocation.GetLocationAsync();

            if (location != null)
            {
                // Geocodificación
                var placemarks = await Geocoding.GetPlacemarksAsync(location);
                // Only the first placemark is used; a null or empty result leaves both labels and
                // storage untouched.
                var placemark = placemarks?.FirstOrDefault();

                if (placemark != null)
                {
                    string pais = placemark.CountryName;
                    string ciudad = placemark.Locality;

                    // CountryName and Locality can be null for some placemarks; SecureStorage
                    // takes no null, so a missing one is stored empty.
                    await SecureStorage.SetAsync("pais", pais ?? "");
                    await SecureStorage.SetAsync("ciudad", ciudad ?? "");

                    lbciudad.Text = ciudad;
                    lbpais.Text = pais;
                }
            }
        }
        catch (Exception ex)
        {
            // Both labels get the same prefixed text, which the continue handler recognises with
            // StartsWith.
            lbciudad.Text = "Error al obtener la ubicación: " + ex.Message;
            lbpais.Text = "Error al obtener la ubicación: " + ex.Message;
        }
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        // A label still showing its initial "Cargando..." text, the error text or nothing means
        // the lookup never finished, failed or found no name, so the server is not called.
        if (string.IsNullOrEmpty(lbpais.Text) || lbpais.Text == "Cargando pais..." || lbpais.Text.StartsWith("Error al obtener"))
        {
            this.DisplayAlert("Error interno", "Error faltal cierra la app e intenta nuevamente", "Ok");  
        }
        else if (string.IsNullOrEmpty(lbciudad.Text) || lbciudad.Text == "Cargando ciudad..." || lbciudad.Text.StartsWith("Error al obtener"))
        {
            this.DisplayAlert("Error interno", "Error faltal cierra la app e intenta nuevamente", "Ok");
        }else
        {
            // Country and city come from storage, not the labels; both are written together by the
            // lookup.
            string Token = await SecureStorage.GetAsync("TokenUser");
            string Pais= await SecureStorage.GetAsync("pais");
            string Ciudad = await SecureStorage.GetAsync("ciudad");
            if(await Ins.ActualizaPaisCiudadBase(Token, Pais, Ciudad)){

                string FechaA = await SecureStorage.GetAsync("FechaActualizacion");
                string FechaB = await SecureStorage.GetAsync("FechaActualizacionDocumentos");
                string FechaC = await SecureStorage.GetAsync("FechaActualizacionFotoP");
                string MedioTrans = await SecureStorage.GetAsync("Medio_transporte");

                // Stored as "True" (bool.ToString) before navigating, whichever page follows.
                await SecureStorage.SetAsync("InscripcionDomi", true.ToString());

                // Keys are checked in a fixed order, and the first null or empty one picks the
                // page. For example, with "FechaActualizacion" set and
                // "FechaActualizacionDocumentos" empty, DigiUsuarioEdita is pushed. When all four
                // are set, PreDigitaliza is pushed.
                if (FechaA == null | FechaA == "")
                {
                    await Navigation.PushAsync(new InscripcionDomi());
                }else if (FechaB == null | FechaB == "")
                {
                    await Navigation.PushAsync(new DigiUsuarioEdita());
                }else if (FechaC == null | FechaC == "")
                {
                    await Navigation.PushAsync(new Foto_perfil());
                }
                else if (MedioTrans == null | MedioTrans == "")
                {
                    await Navigation.PushAsync(new MedioTransporte());
                }else
                {
                    await Navigation.PushAsync(new PreDigitaliza());
                }
            }else{
                // Reached when ActualizaPaisCiudadBase returns false; nothing is stored and no
                // navigation happens.
                await DisplayAlert("Error al guardar", "Error faltal intenta nuevamente", "Ok");
            }
        }
    }
}
