/*
 * Fills the labels with a request's profile data read from shared navigation data, then opens the
 * documents page after an alert.
 */
using static EvmeTro.Servicios.Cysalor.Admin;

namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class DatosSecundariosDomi : ContentPage
{
	public DatosSecundariosDomi()
	{
		InitializeComponent();
        // The `as` cast yields null for any other type, and the labels then stay unset.
        SolicitudesDomiciliario Sn = Solicitudes.NavigationData.Data as SolicitudesDomiciliario;
        if( Sn != null)
        {
            lbcelular.Text = Sn.Dperfil.Celular;
            lbcorreo.Text = Sn.Dperfil.Correo;
            lbsexo.Text = Sn.Dperfil.Sexo;

            // Parse throws on text it cannot read; a birth date of 1990-03-05 shows as 5/03/1990.
            DateTime fecha = DateTime.Parse(Sn.Dperfil.Fecha_Nacimiento);
            lbfechan.Text = fecha.ToString("d/MM/yyy");
        }
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        await DisplayAlert("Continuaremos con la informacion final documentos y aprobación", "Confirma toda la información manejando el protocolo establecido.", "Ok entiendo");

        // Navigation runs only after the alert is dismissed.
        await Shell.Current.GoToAsync(nameof(DocumentosDomi));
    }
}
