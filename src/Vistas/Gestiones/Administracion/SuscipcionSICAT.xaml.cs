/*
 * Edits an existing subscription's cutoff date and price on a page, then sends the update through
 * a `Licencias` method chosen by the company name read from secure storage. The constructor fills
 * the fields and starts loading that name; the button handler validates it and the user token
 * before sending.
 */
using EvmeTro.Servicios.Sicat;
using System;
using System.Globalization;
using Microsoft.Maui.Controls.Compatibility;

namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class SuscipcionSICAT : ContentPage
{

    Servicios.Sicat.Licencias licencias = new Servicios.Sicat.Licencias();
    string id = string.Empty;
    /// <summary>
    /// Stays empty until `Carga` finishes.
    /// </summary>
    string Empresa = string.Empty;

    public SuscipcionSICAT(Servicios.Sicat.Licencias.SuscripcionActual suscripcion)
    {
        InitializeComponent();
        // With a null subscription `Carga` never runs, so every click shows the
        // missing-information error.
        if (suscripcion != null)
        {
            txtfechacorte.Date = suscripcion.FechaCorte;
            txtprecio.Text = suscripcion.Precio;
            id = suscripcion.Id;
            Carga();
        }
    }

    public async void Carga()
    {
        // The constructor does not await this, so a click before it completes still sees an empty
        // `Empresa`.
        Empresa = await SecureStorage.GetAsync("EmpresaLicencia");
        lbnombreempresa.Text = "Empresa: " + Empresa;
    }
    async void btnactualizarsus_Clicked(object sender, EventArgs e)
    {
        string tokenUser = await SecureStorage.GetAsync("TokenUser");

        if (string.IsNullOrEmpty(Empresa) || string.IsNullOrEmpty(tokenUser))
        {
            await DisplayAlert("Error", "No se encontró la información de la empresa o del token del usuario.", "OK");
            return;
        }

        await btnactualizarsus.RotateYTo(180, 1000);
        await btnactualizarsus.RotateYTo(0, 1000);
        // Formatting and parsing with the same invariant pattern keeps only the day, month and
        // year, leaving midnight as the time.
        string fc = txtfechacorte.Date?.ToString("d/MM/yyyy", CultureInfo.InvariantCulture);
        string precio = txtprecio.Text;
        DateTime fecha = DateTime.ParseExact(fc, "d/MM/yyyy", CultureInfo.InvariantCulture);

        // Only these two exact, case-sensitive names send an update; any other name stops with an
        // error.
        if (Empresa == "Sylara")
        {
            await licencias.ActualizarSusSylara(tokenUser, id, fecha, precio);
        }
        else
        if (Empresa == "Elralix")
        {
            await licencias.ActualizarSusTalterix(tokenUser, id, fecha, precio);
        }
        else
        {
            await DisplayAlert("Error", "Empresa no reconocida", "OK");
            return;
        }


        // Replacing `MainPage` discards the current navigation stack.
        Application.Current.MainPage = new AppShell();
    }
}
