/*
 * Shows a notification banner as a popup. The constructor that takes arguments fills in the title,
 * message, image and background, plays a packaged sound, vibrates for 300 ms and can show an
 * action button. The entry and exit animations are public and must be run by the caller.
 * AnimarSalida closes the popup when its animation ends. Tapping the button awaits the stored
 * action and then closes the popup.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Animations;
using Plugin.Maui.Audio;
using Plugin.Vibrate;
using System.Threading.Tasks;

namespace EvmeTro.Vistas.Inicial;

public partial class InAppBannerPopup : Popup
{
    /// <summary>
    /// Set only when both button text and an action are given; otherwise it stays null and a tap
    /// just closes the popup.
    /// </summary>
    private Func<Task> _accion;
    public readonly IAudioManager _audioManager;

    public InAppBannerPopup()
    {
        InitializeComponent();
        _audioManager = AudioManager.Current;
    }

    /// <summary>
    /// Null arguments fall back to defaults in Mostrar: the taxi image, the noti.wav sound and a
    /// light green background.
    /// </summary>
    public InAppBannerPopup(string titulo, string mensaje, string imagen = null, string textoBoton = null, Func<Task> accion = null, string sonido = null, Color colorFondo = null) : this()
    {
        Mostrar(titulo, mensaje, imagen, textoBoton, accion, sonido, colorFondo);
    }

    // ANIMACIÓN DE ENTRADA
    public async Task AnimarEntrada()
    {
        Banner.Opacity = 0;
        // Starts invisible and 150 units above its resting place, so the banner drops in.
        Banner.TranslationY = -150;

        // The fade and the slide run together for 300 ms and overshoot to 15 below rest; a 150 ms
        // bounce then brings the banner back to 0.
        await Task.WhenAll(
            Banner.FadeTo(1, 300),
            Banner.TranslateTo(0, 15, 300, Easing.CubicOut) // baja hasta 15px
        );

        // Rebote final al caer
        await Banner.TranslateTo(0, 0, 150, Easing.BounceOut);
    }

    // ANIMACIÓN DE SALIDA
    public async Task AnimarSalida()
    {
        await Task.WhenAll(
            Banner.FadeTo(0, 200),
            Banner.TranslateTo(0, -100, 200, Easing.CubicIn)
        );

        // Runs only after the exit animation finishes, so the banner is seen leaving.
        Close();
    }

    private async void Mostrar(string titulo, string mensaje, string imagen, string textoBoton, Func<Task> accion, string sonido, Color colorFondo)
    {
        BannerTitulo.Text = titulo;
        BannerMensaje.Text = mensaje;
        BannerImagen.Source = string.IsNullOrWhiteSpace(imagen) ? "taxi_solid.svg" : imagen;
        Banner.BackgroundColor = colorFondo ?? Colors.LightGreen;

        // Reproducir sonido
        try
        {
            // Any failure to open or play the sound is swallowed, so the banner still appears;
            // vibration errors are handled the same way below.
            var stream = await FileSystem.OpenAppPackageFileAsync(sonido ?? "noti.wav");
            var player = _audioManager.CreatePlayer(stream);
            player.Play();
        }
        catch (Exception)
        {
        }

        // Vibrar
        try
        {
            CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(300));
        }
        catch (Exception)
        {
        }

        // Mostrar botón si existe acción

        if (!string.IsNullOrWhiteSpace(textoBoton) && accion != null)
        {
            BannerBotonAccion.Text = textoBoton;
            BannerBotonAccion.IsVisible = true;
            BannerBotonAccion.BackgroundColor = Colors.White;
            BannerBotonAccion.TextColor = Colors.Black;
            BannerBotonAccion.CornerRadius = 500;
            BannerBotonAccion.BorderWidth = 5;
            BannerBotonAccion.BorderColor = Colors.Red;
            _accion = accion;
        }
    }

    private async void BannerBotonAccion_Clicked(object sender, EventArgs e)
    {
        if (_accion != null)
        {
            // The popup closes only after the action's task completes.
            await _accion.Invoke();
        }
        Close();
    }
}
