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
    /// extra; the shell goes there.
    /// </summary>
    private void AbrirRutaInterna(Intent intent)
    {
        string ruta = intent?.GetStringExtra("rutaInterna");
        if (!string.IsNullOrEmpty(ruta) && Shell.Current != null)
        {
            MainThread.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync(ruta));
        }
    }
}
