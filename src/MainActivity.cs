using Android.App;
using Android.Content;
using Android.OS;

namespace EvmeTro;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        AbrirRutaInterna(Intent);
    }

    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        AbrirRutaInterna(intent);
    }

    /// <summary>
    /// A tapped notification (NotificationService) carries the in-app route in the "rutaInterna"
    /// extra; the shell goes there. On a cold start App opens the shell only after reading the
    /// stored token, so the route waits for the shell to appear.
    /// </summary>
    private void AbrirRutaInterna(Intent intent)
    {
        string ruta = intent?.GetStringExtra("rutaInterna");
        if (string.IsNullOrEmpty(ruta))
        {
            return;
        }
        if (Shell.Current != null)
        {
            MainThread.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync(ruta));
            return;
        }
        var ventana = Microsoft.Maui.Controls.Application.Current.Windows[0] as Microsoft.Maui.Controls.Window;
        void AlCambiarPagina(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Microsoft.Maui.Controls.Window.Page) && ventana.Page is Shell shell)
            {
                ventana.PropertyChanged -= AlCambiarPagina;
                MainThread.BeginInvokeOnMainThread(async () => await shell.GoToAsync(ruta));
            }
        }
        ventana.PropertyChanged += AlCambiarPagina;
    }
}
