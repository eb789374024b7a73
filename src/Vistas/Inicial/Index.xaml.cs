/*
 * Runs a home page that greets the signed-in user and, based on values read from SecureStorage,
 * shows either a bank-details prompt or a button for going active. Going active starts a
 * background loop that refreshes the request list every 10 seconds until the worker goes inactive.
 * Tapping a request loads its sale model and opens it on a management page. The estaActivo flag
 * and the cts token source are shared between the toggle handler, the loop and the list refresh.
 */
using EvmeTro.Servicios;
using EvmeTro.Servicios.Cysalor;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Gestiones;
using System.Collections;


namespace EvmeTro.Vistas.Inicial;

public partial class Index : ContentPage
{
    /// <summary>
    /// Loads the profile for the stored token each time the page appears.
    /// </summary>
    Mperfil perfil = new Mperfil();
    /// <summary>
    /// Service that supplies both the request list and the sale model for a chosen request.
    /// </summary>
    SolbeMex lg = new SolbeMex();
    List<SolbeMex.SolbeMexs> lista = new List<SolbeMex.SolbeMexs>();
    private bool BloqueoNuevaS;
    private bool _cargandoSolicitudes;
    /// <summary>
    /// Replaced on each activation. It stays null until the first activation, which is why the stop
    /// method uses ?. to cancel it.
    /// </summary>
    private CancellationTokenSource? cts;
    /// <summary>
    /// Set before the loop starts and cleared before it stops, so a refresh that finishes late sees
    /// the current state.
    /// </summary>
    private bool estaActivo = false;
    public Index()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs on every appearance, not only the first, so the stored values are read again after
    /// returning from another page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        MainContent.IsVisible = false;
        loader.IsVisible = true;
        loader.IsRunning = true;


        await Cargafull();


        MainContent.IsVisible = true;
        loader.IsRunning = false;
        loader.IsVisible = false;



    }

    /// <summary>
    /// Does nothing beyond the profile load when no token is stored, leaving every button at its
    /// markup state.
    /// </summary>
    public async Task Cargafull()
    {
        // Recuperar el token y el primer nombre
        string tokenU = await SecureStorage.GetAsync("TokenUser");
        if (!string.IsNullOrEmpty(tokenU))
        {
            await perfil.CargaPerfil(tokenU);
            string nombreU = await SecureStorage.GetAsync("NombreUser");
            if (!string.IsNullOrEmpty(nombreU))
            {
                lbnombre.Text = $"Hola: {nombreU}";
            }
            // Stays false when the key is missing or unparseable. For example, "True" parses to
            // true, but "si" fails TryParse and leaves false.
            bool capacitado = false;
            string capataz = await SecureStorage.GetAsync("Capacitado_Aprobado");
            if (!string.IsNullOrEmpty(capataz))
            {
                bool.TryParse(capataz, out capacitado);
            }

            string NombreBanco = await SecureStorage.GetAsync("NombreBanco");
            string CuentaBancaria = await SecureStorage.GetAsync("CuentaBancaria");
            string FechaActualizacion = await SecureStorage.GetAsync("FechaActualizacionCCuentaB");
            // Any one of the three stored values missing counts as incomplete bank details; with all
            // three the prompt is hidden again, for example on return from InfoBanca.
            if (string.IsNullOrEmpty(NombreBanco) || string.IsNullOrEmpty(CuentaBancaria) || string.IsNullOrEmpty(FechaActualizacion))
            {
                btninfobancaria.IsVisible = true;
            }
            else
            {
                btninfobancaria.IsVisible = false;
            }
            // The activation button appears only when the user is trained and the bank prompt is
            // hidden. When the user is not trained, its visibility is left untouched.
            if (capacitado == true)
            {
                if (btninfobancaria.IsVisible == false)
                {
                    BtnActivarse.IsVisible = true;
                }
                else { BtnActivarse.IsVisible = false; }

            }
        }
    }
    private async void OnTransporteClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//Sicat/Transportes");
    }

    private async void OnDomicilioClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//Cysalor/Domicilios");
    }

    private async void OnTecnicoClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//TecStore/Tienda");
       
    }

    private async void OnVerMasClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//Cysalor/Domicilios");
    }
    private async void btninfobancaria_Clicked(object sender, EventArgs e)
    {
        // Fades out and back in over 1000 ms each, so navigation starts about 2 seconds after the
        // tap.
        await btninfobancaria.FadeTo(0, 1000);
        await btninfobancaria.FadeTo(1, 1000);
        await Navigation.PushAsync(new InfoBanca());

    }

    /// <summary>
    /// The list is replaced on every call, but its visibility only changes under the condition
    /// below.
    /// </summary>
    private async void CargarSolicitudesSolbeMex()
    {
        var tokenU = await SecureStorage.GetAsync("TokenUser");

        Lssolbemex.ItemsSource = await lg.CargarSolicitudesDomi(tokenU);
        var itemsSourceTransporte = Lssolbemex.ItemsSource as IList;
        // Shows the list only when it has items and the worker is still active; an empty result
        // never hides it again, so a list made visible earlier stays visible.
        if (itemsSourceTransporte != null && itemsSourceTransporte.Count > 0 && BloqueoNuevaS == false && estaActivo)
        {
            linea1.IsVisible = true;
            Lssolbemex.IsVisible = true;
            lblistados.IsVisible = true;
        }
    }
    /// <summary>
    /// The loop task is discarded rather than awaited, so the caller returns at once while loading
    /// continues on its own.
    /// </summary>
    public void IniciarCargaAutomatica()
    {
        cts = new CancellationTokenSource();
        _ = LoopCargarSolicitudes(cts.Token);
    }

    public void DetenerCargaAutomatica()
    {
        cts?.Cancel();
    }

    /// <summary>
    /// Loads once immediately and then waits. Cancelling the token ends the pending delay with an
    /// exception, which stops the loop.
    /// </summary>
    private async Task LoopCargarSolicitudes(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // Not awaited, so the 10-second wait begins as soon as the load reaches its first
            // await, not when it finishes.
            CargarSolicitudesSolbeMex();
            await Task.Delay(10000, token); // cada 10 segundos
        }
    }



    /// <summary>
    /// Each tap toggles between active and inactive, and nothing changes if the user cancels the
    /// confirmation.
    /// </summary>
    private async void OnActivarseClicked(object sender, EventArgs e)
    {
        await BtnActivarse.ScaleTo(1.1, 100);
        await BtnActivarse.ScaleTo(1, 100);

        if (!estaActivo)
        {
            bool confirmar = await DisplayAlert("Activarse", "¿Deseas activarte para recibir solicitudes?", "Sí", "Cancelar");
            if (!confirmar) return;

            estaActivo = true;
            BtnActivarse.Text = "🛑 Inactivarse";
            BtnActivarse.BackgroundColor = Colors.Red;
            await DisplayAlert("Activado", "Ahora estás activo para recibir solicitudes.", "OK");
            // estaActivo is already true here, so the loop's first load can pass the visibility
            // check.
            IniciarCargaAutomatica();


            Lssolbemex.IsVisible = true;
            lblistados.IsVisible = true;

        }
        else
        {
            bool confirmar = await DisplayAlert("Inactivarse", "¿Deseas dejar de recibir solicitudes?", "Sí", "Cancelar");
            if (!confirmar) return;

            // Cleared before cancelling, so a load still in flight cannot make the list visible
            // again.
            estaActivo = false;
            DetenerCargaAutomatica();
            BtnActivarse.Text = "🚀 Activarse para trabajar";
            BtnActivarse.BackgroundColor = Color.FromArgb("#FF6D00");
            Lssolbemex.IsVisible = false;
            lblistados.IsVisible = false;
            await DisplayAlert("Inactivo", "Ya no estás disponible para solicitudes.", "OK");
        }
    }
    /// <summary>
    /// Reads the selection from the list rather than from the sender, so a tap with nothing
    /// selected shows the notice.
    /// </summary>
    private async void ImageCell_Tapped(object sender, EventArgs e)
    {
        var selectedItemObject = Lssolbemex.SelectedItem as SolbeMex.SolbeMexs;
        var store = selectedItemObject as SolbeMex.SolbeMexs;

        if (store == null)
        {
            await DisplayAlert("Aviso", "Por favor, seleccione una solicitud válida.", "OK");
            return;
        }

        // Each later check shows its own alert and returns, in this order: ID, token, then model.
        bool aceptarDomi = await DisplayAlert("¿Aceptar domicilio?", "Recuerde entregarlo en el menor tiempo posible y brindar el mejor servicio al cliente.", "Aceptar", "Cancelar");
        if (!aceptarDomi)
        {
            return;
        }
        try
        {
            // The ID arrives as text. For example, "42" becomes 42, while an empty or non-numeric
            // value stops here.
            if (!int.TryParse(store.idv, out int idv))
            {
                await DisplayAlert("Error", "El ID del domicilio es inválido.", "OK");
                return;
            }

            string tokenU = await SecureStorage.GetAsync("TokenUser");

            if (string.IsNullOrEmpty(tokenU))
            {
                await DisplayAlert("Error", "No se encontró el token de sesión del usuario.", "OK");
                return;
            }

            var modelo = await lg.CargarModeloVenta(tokenU, idv);

            if (modelo == null)
            {
                await DisplayAlert("Error", "No se pudo cargar la información del domicilio.", "OK");
                return;
            }

            // Attaches the tapped list item to the loaded model so the management page receives
            // both.
            modelo.Store = store;


            await Navigation.PushAsync(new GesSolicitud(modelo));

        }
        catch (Exception ex)
        {
            await DisplayAlert("Error inesperado", "Ocurrió un error: " + ex.Message, "OK");
        }
    }

    private async void ImageCell_Tapped_1(object sender, EventArgs e)
    {

    }
}
