// The app's start on the stand-in phone (stubs/Android), doing Android's part and no more: it
// creates MainApplication, runs its OnCreate, opens MainActivity, waits for the first screen and
// prints its visible text.
using Android.Content;
using Android.Runtime;
using Android.Simulado;
using EvmeTro;
using Microsoft.Maui.Controls;

var aplicacion = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
aplicacion.OnCreate();
Dispositivo.Lanzar(new Intent(aplicacion, typeof(MainActivity)));
Dispositivo.Esperar(() => Dispositivo.Pagina is Page pagina && pagina.GetType() != typeof(ContentPage), "la primera pantalla", 60);
Console.WriteLine(Dispositivo.Texto());
