using System.Diagnostics;
using System.Net.Http.Json;
using Android.Content;
using Android.Runtime;
using Android.Simulado;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmeTro.Tests;

/// <summary>
/// The backend stand-in (stubs/Api) as the tests use it: started once if it isn't running, its
/// state reloaded from the seed before each test, its state and outbox read.
/// </summary>
public static class Servidor
{
    static readonly HttpClient cliente = new HttpClient { BaseAddress = new Uri("https://api.example") };
    static Process proceso;

    public static void Iniciar()
    {
        if (Responde())
        {
            return;
        }
        var raiz = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(raiz.FullName, "stubs", "Api")))
        {
            raiz = raiz.Parent;
        }
        var api = Path.Combine(raiz.FullName, "stubs", "Api");
        var dll = Directory.GetFiles(Path.Combine(api, "bin"), "Api.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
        proceso = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"") { WorkingDirectory = api, RedirectStandardOutput = true });
        proceso.OutputDataReceived += (s, e) => { };
        proceso.BeginOutputReadLine();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => proceso.Kill();
        var limite = DateTime.UtcNow.AddSeconds(60);
        while (!Responde())
        {
            if (DateTime.UtcNow > limite)
            {
                throw new TimeoutException("El servidor de prueba no arrancó");
            }
            Thread.Sleep(200);
        }
    }

    static bool Responde()
    {
        try
        {
            return cliente.GetAsync("/_pruebas/correos").Result.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public static void Reiniciar() => cliente.PostAsync("/_pruebas/reiniciar", null).Result.EnsureSuccessStatusCode();

    public static JObject Estado() => JObject.Parse(cliente.GetStringAsync("/_pruebas/estado").Result);

    public static JToken Usuario(string correo) =>
        Estado()["Usuarios"].First(u => string.Equals((string)u["Correo"], correo, StringComparison.OrdinalIgnoreCase));

    /// <summary>The last code mailed to that address.</summary>
    public static string Codigo(string correo) =>
        (string)JArray.Parse(cliente.GetStringAsync("/_pruebas/correos").Result).Last(c => string.Equals((string)c["Para"], correo, StringComparison.OrdinalIgnoreCase))["Codigo"];

    /// <summary>Puts a user in a state without walking every screen.</summary>
    public static void Cambiar(string correo, object cambios)
    {
        var datos = JObject.FromObject(cambios);
        datos["Correo"] = correo;
        cliente.PostAsync("/_pruebas/usuario", new StringContent(datos.ToString(), System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

    /// <summary>Signs in as the app does and returns the token.</summary>
    public static string Token(string correo, string password)
    {
        var respuesta = cliente.PostAsJsonAsync("/api/Account/login", new { correo, password }).Result;
        return (string)JObject.Parse(respuesta.Content.ReadAsStringAsync().Result)["token"];
    }
}

/// <summary>
/// A test on the stand-in phone: a new phone and the server's seed state for each test, the app
/// started as Android starts it, and any crash of the app failing the test.
/// </summary>
public abstract class PruebaTelefono : IDisposable
{
    public const string Admin = "admin@evmetro.example";
    public const string Verificador = "verificador@evmetro.example";
    public const string Usuario = "usuario@evmetro.example";
    public const string Domiciliario = "domiciliario@evmetro.example";

    protected PruebaTelefono()
    {
        Servidor.Iniciar();
        Servidor.Reiniciar();
        Dispositivo.Reiniciar();
    }

    /// <summary>Android's part: MainApplication created and its OnCreate run, MainActivity opened.</summary>
    protected static void Encender()
    {
        var aplicacion = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        aplicacion.OnCreate();
        Dispositivo.Lanzar(new Intent(aplicacion, typeof(MainActivity)));
    }

    /// <summary>Starts the app already signed in, as after an earlier sign-in on this phone.</summary>
    protected static void EncenderComo(string correo, string password)
    {
        Dispositivo.Almacen["TokenUser"] = Servidor.Token(correo, password);
        Encender();
        Dispositivo.Esperar(() => Plataforma.Ventana?.Page is AppShell shell && shell.CurrentPage != null, "el shell");
    }

    public void Dispose()
    {
        lock (Dispositivo.Fallos)
        {
            Assert.Empty(Dispositivo.Fallos);
        }
    }
}
