/*
 * Slides a notification banner in from above with a sound, a short vibration and an optional
 * action button, then hides it after a delay. Mostrar fills the labels and image and stores the
 * callback in _accion for the button handler. It then animates the banner in and waits. Ocultar
 * reverses the animation and hides the view. The close button, the action button and the timer all
 * end in Ocultar.
 */
using CommunityToolkit.Maui.Core;
using Plugin.Maui.Audio;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace EvmeTro.Vistas.Inicial;

public partial class InAppBanner : ContentView
{
    /// <summary>
    /// Set by Mostrar only when both button text and a callback are given, and cleared otherwise,
    /// so a callback from an earlier banner cannot run.
    /// </summary>
    private Func<Task>? _accion;
    private readonly IAudioManager _audioManager;
    // Counts the banners shown, so only the latest one's timer hides the view.
    private int _mostrados;

    public InAppBanner()
    {
        InitializeComponent();
        _audioManager = AudioManager.Current;
    }

    public async Task Mostrar(
            string titulo,
            string mensaje,
            string? imagen = null,
            string? textoBoton = null,
            Func<Task>? accion = null,
            int tiempo = 6000,
            string? sonido = null,
            Microsoft.Maui.Graphics.Color? colorFondo = null)
    {
        // Captures this call's number, e.g. a second call raises the counter to 2, so the first
        // call's timer sees 1 and leaves the newer banner up.
        int mostrado = ++_mostrados;
        BannerTitulo.Text = titulo;
        BannerMensaje.Text = mensaje;
        BannerImagen.Source = !string.IsNullOrWhiteSpace(imagen) ? imagen : "taxi_solid.svg";
        BannerBotonAccion.BackgroundColor = Colors.White;
        BannerBotonAccion.TextColor = Colors.Black;
        BannerBotonAccion.CornerRadius = 500;
        BannerBotonAccion.BorderWidth = 5;
        BannerBotonAccion.BorderColor = Colors.Red;
        Banner.BackgroundColor = colorFondo ?? Colors.LightGreen;
        // Text without a callback, or a callback without text, hides the button.
        if (!string.IsNullOrWhiteSpace(textoBoton) && accion != null)
        {
            BannerBotonAccion.Text = textoBoton;
            BannerBotonAccion.IsVisible = true;
            _accion = accion;
        }
        else
        {
            BannerBotonAccion.IsVisible = false;
            _accion = null;
        }

        // 🔊 Sonido
        try
        {
            // Falls back to the packaged "noti.wav"; a missing file or player failure is swallowed
            // so the banner still appears.
            var stream = await FileSystem.OpenAppPackageFileAsync(sonido ?? "noti.wav");
            var player = _audioManager.CreatePlayer(stream);
            player.Play();
        }
        catch (Exception) { }


        // 📳 Vibración
        try
        {
            Plugin.Vibrate.CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(300));
        }
        catch (Exception) { }

        // 🔹 Animación de aparición
        this.IsVisible = true;
        // Starts 200 units above and transparent; the fade and the slide are awaited one after the
        // other, not run together.
        Banner.Opacity = 0;
        Banner.TranslationY = -200;

        await Banner.FadeTo(1, 300);
        await Banner.TranslateTo(0, 0, 300, Easing.CubicOut);

        // ⏳ Ocultar automáticamente
        await Task.Delay(tiempo);
        // Runs even if the banner was already closed by hand, replaying the hide animation on a
        // hidden view; skipped when a newer banner was shown meanwhile, whose own timer hides it.
        if (mostrado == _mostrados)
            await Ocultar();
    }

    public async Task Ocultar()
    {
        await Banner.FadeTo(0, 250);
        await Banner.TranslateTo(0, -200, 300, Easing.CubicIn);
        this.IsVisible = false;
    }

    private async void Cerrar_Clicked(object sender, EventArgs e) => await Ocultar();

    /// <summary>
    /// Awaits the action before hiding, so the banner stays up while it runs; if the action throws,
    /// Ocultar is not reached.
    /// </summary>
    private async void BannerBotonAccion_Clicked(object sender, EventArgs e)
    {
        if (_accion != null)
            await _accion(); 
        await Ocultar();
    }
}
