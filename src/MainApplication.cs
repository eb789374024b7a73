/*
 * Android entry point: when the runtime creates the application, it builds the MAUI app through
 * MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Runtime;

namespace EvmeTro;

[Application]
public class MainApplication : MauiApplication
{ 
    public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) {  }
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
