using Android.App;
using Android.Content;
using Android.OS;

namespace EvmeTro;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
}
