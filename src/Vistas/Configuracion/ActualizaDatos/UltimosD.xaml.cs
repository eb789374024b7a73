/*
 * Page for editing gender, document type, document number and birth date, which then locks those
 * fields for 30 days after a successful save. The constructor fills the two pickers and loads the
 * stored values from SecureStorage. It then enables or disables the inputs based on the stored
 * last-update time. The save handler validates each field and sends the values with the stored
 * user token to the Inscripcion service. On success it writes them and the current time back to
 * SecureStorage before navigating on, with feedback shown through a timed banner that every caller
 * awaits.
 */
using System.Collections.ObjectModel;
using EvmeTro.Servicios.Cysalor;
namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class UltimosD : ContentPage
{
    /// <summary>
    /// The first entry of each list is a prompt; the save handler rejects index 0, so it cannot be
    /// submitted as a value.
    /// </summary>
    public ObservableCollection<string> Items2 { get; set; }
    public ObservableCollection<string> Items3 { get; set; }
    /// <summary>
    /// Birth date as text, sent on save; it is set from storage on load or by the date picker
    /// handler as yyyy-MM-dd. The save check tests this field rather than the picker, so an empty
    /// value blocks saving.
    /// </summary>
    private string fecha = string.Empty;



    // Variable para almacenar la fecha de la última edición
    private DateTime? ultimaEdicion;

    // Constante para definir el periodo de bloqueo (30 días)
    private const int DIAS_BLOQUEO = 30;

    public UltimosD()
    {
        InitializeComponent();

        Items2 = new ObservableCollection<string> { "Genero", "Masculino", "Femenino" };
        Items3 = new ObservableCollection<string> { "Tipo de DNI", "Cédula de Ciudadanía", "Cédula de Extranjería", "Permiso especial de permanencia" };

        // Asignar los datos al Picker
        txtgenero.ItemsSource = Items2;
        txttipod.ItemsSource = Items3;
        CargarDatos();
    }

    /// <summary>
    /// Shows the banner for about 3.5 seconds in total (250 ms fade in, 3 s hold, 250 ms fade out);
    /// because callers await it, anything after it waits that long.
    /// </summary>
    private async Task MostrarBanner(string mensaje, Microsoft.Maui.Graphics.Color colorFondo)
    {
        Banner.BackgroundColor = colorFondo;
        BannerText.Text = mensaje;
        Banner.IsVisible = true;
        await Banner.FadeTo(1, 250, Easing.CubicIn);
        await Task.Delay(3000);
        await Banner.FadeTo(0, 250, Easing.CubicOut);
        Banner.IsVisible = false;
    }

    /// <summary>
    /// async void: the constructor does not wait, so an exception here is not caught by the
    /// caller. The picker lists are assigned before it starts, so the stored selections find them.
    /// </summary>
    public async void CargarDatos()
    {
        txtgenero.SelectedItem = await SecureStorage.GetAsync("Sexo");
        txttipod.SelectedItem = await SecureStorage.GetAsync("TipoD");
        txtidentificacion.Text = await SecureStorage.GetAsync("Documento");

        fecha = await SecureStorage.GetAsync("Fecha_Nacimiento");
        if (!string.IsNullOrEmpty(fecha))
            txtfechanacimiento.Date = DateTime.Parse(fecha);

        // An absent or empty value leaves ultimaEdicion null, which the check below treats as
        // never edited.
        string fechaGuardada = await SecureStorage.GetAsync("FechaActualizacion");
        if (fechaGuardada != null && fechaGuardada != "")
        {
            DateTime fechaEdicion = DateTime.Parse(fechaGuardada);
            ultimaEdicion = fechaEdicion;
        }

        // Example: a last update 10 days ago gives 10 < 30, so every input and the save button are
        // disabled and the lock label shows; at 30 days or more, or with no stored time, editing
        // is allowed.
        bool puedeEditar = !ultimaEdicion.HasValue || (DateTime.Now - ultimaEdicion.Value).TotalDays >= DIAS_BLOQUEO;
        lblBloqueoEdicion.IsVisible = !puedeEditar;
        txtgenero.IsEnabled = puedeEditar;
        btnGuardarCambios.IsEnabled = puedeEditar;
        txttipod.IsEnabled = puedeEditar;
        txtidentificacion.IsEnabled = puedeEditar;
        txtfechanacimiento.IsEnabled = puedeEditar;
    }

    public async void btnGuardarCambios_Clicked(object sender, EventArgs e)
    {
        // Index 0 is the prompt entry of Items2, so it counts as no choice; the null check covers
        // a picker with nothing selected.
        if (txtgenero.SelectedIndex == 0 || string.IsNullOrEmpty(txtgenero.SelectedItem?.ToString()))
        {
            await MostrarBanner("¿Cuál es el género? (Masculino, Femenino, etc...)", Colors.Red);
            return;
        }

        if (txttipod.SelectedIndex == 0 || string.IsNullOrEmpty(txttipod.SelectedItem?.ToString()))
        {
            await MostrarBanner("¿Cuál es el tipo de documento?", Colors.Red);
            return;
        }

        if (string.IsNullOrWhiteSpace(txtidentificacion.Text))
        {
            await MostrarBanner("¿Cuál es tu número de identificación?", Colors.Red);
            return;
        }

        if (string.IsNullOrWhiteSpace(fecha))
        {
            await MostrarBanner("¿Cuál es tu fecha de nacimiento?", Colors.Red);
            return;
        }

        try
        {
            // The fade out and back in takes two seconds before any request is made.
            await btnGuardarCambios.FadeTo(0, 1000);
            await btnGuardarCambios.FadeTo(1, 1000);

            string genero = txtgenero.SelectedItem.ToString();
            string tipoDocumento = txttipod.SelectedItem.ToString();
            string documento = txtidentificacion.Text.Trim();
            string token = await SecureStorage.GetAsync("TokenUser");

            // Without a stored token the request is not sent and nothing is saved locally.
            if (string.IsNullOrEmpty(token))
            {
                await MostrarBanner("Token de usuario no encontrado.", Colors.Red);
                return;
            }

            var inscripcionService = new Servicios.Cysalor.Inscripcion();
            bool response = await inscripcionService.UltimosDatos(token, genero, tipoDocumento, documento, fecha);

            if (response)
            {
                await btnGuardarCambios.FadeTo(0, 1000);
                await btnGuardarCambios.FadeTo(1, 1000);

                // Local values are written only after the service reports success, so a failed
                // request leaves the stored data and the lock unchanged.
                await SecureStorage.SetAsync("Sexo", genero);
                await SecureStorage.SetAsync("TipoD", tipoDocumento);
                await SecureStorage.SetAsync("Documento", documento);
                await SecureStorage.SetAsync("Fecha_Nacimiento", fecha);
                // The lock starts from local time written as the server writes it (ISO 8601), which
                // the DateTime.Parse on load reads in any culture.
                await SecureStorage.SetAsync("FechaActualizacion", DateTime.Now.ToString("s"));

                await MostrarBanner("Datos actualizados correctamente", Colors.DarkGreen);
                // Navigation happens only after the success banner has finished.
                await Shell.Current.GoToAsync("DigiUsuarioEdita");
            }
            else
            {
                await MostrarBanner("Error al Actualizar Datos", Colors.Red);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the token read, the service call or the storage writes end up here,
            // and their message is shown in the banner.
            await MostrarBanner("Error al Actualizar Datos: " + ex.Message, Colors.Red);
        }
    }

    private void txtfechanacimiento_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Kept in the same yyyy-MM-dd form that CargarDatos parses back when the page opens.
        fecha = e.NewDate?.ToString("yyyy-MM-dd");
    }
}
