// Stand-in for the phone's device services that MAUI's Essentials leave unimplemented on a plain
// .NET build: secure storage, camera, file picker, launcher, dialer, location, geocoding, app
// package files, permissions and a network so slow that requests time out. Each answers from the
// device's state in Dispositivo.
using System.Diagnostics;
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Android.Simulado
{
    static class Servicios
    {
        internal static void Instalar()
        {
            Fijar(typeof(SecureStorage), "SetDefault", new Almacen());
            Fijar(typeof(MediaPicker), "SetDefault", new Camara());
            Fijar(typeof(FilePicker), "SetDefault", new SelectorArchivos());
            Fijar(typeof(Launcher), "SetDefault", new Lanzador());
            Fijar(typeof(PhoneDialer), "SetDefault", new Marcador());
            Fijar(typeof(Geolocation), "SetDefault", new Ubicacion());
            Fijar(typeof(Geocoding), "SetCurrent", new Geocodificador());
            Fijar(typeof(FileSystem), "SetCurrent", new SistemaArchivos());

            var harmony = new Harmony("Android.Simulado");
            var permiso = typeof(Permissions.BasePlatformPermission);
            var respuesta = new HarmonyMethod(typeof(Servicios).GetMethod(nameof(Permiso), BindingFlags.NonPublic | BindingFlags.Static));
            harmony.Patch(permiso.GetMethod("RequestAsync"), prefix: respuesta);
            harmony.Patch(permiso.GetMethod("CheckStatusAsync"), prefix: respuesta);
            harmony.Patch(typeof(MainThread).GetProperty("PlatformIsMainThread", BindingFlags.NonPublic | BindingFlags.Static).GetGetMethod(true),
                prefix: new HarmonyMethod(typeof(Servicios).GetMethod(nameof(EsHiloPrincipal), BindingFlags.NonPublic | BindingFlags.Static)));
            harmony.Patch(typeof(MainThread).GetMethod("PlatformBeginInvokeOnMainThread", BindingFlags.NonPublic | BindingFlags.Static),
                prefix: new HarmonyMethod(typeof(Servicios).GetMethod(nameof(InvocarEnHiloPrincipal), BindingFlags.NonPublic | BindingFlags.Static)));
            harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.NonPublic | BindingFlags.Instance),
                prefix: new HarmonyMethod(typeof(Servicios).GetMethod(nameof(AbrirArchivo), BindingFlags.NonPublic | BindingFlags.Static)));
            DiagnosticListener.AllListeners.Subscribe(new Red());
            harmony.Patch(typeof(MauiAppBuilder).GetMethod(nameof(MauiAppBuilder.Build)),
                prefix: new HarmonyMethod(typeof(Servicios).GetMethod(nameof(AntesDeConstruir), BindingFlags.NonPublic | BindingFlags.Static)));
        }

        static void Fijar(Type tipo, string metodo, object implementacion) =>
            tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).Invoke(null, new[] { implementacion });

        static bool Permiso(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(Dispositivo.Permisos);
            return false;
        }

        static bool EsHiloPrincipal(ref bool __result)
        {
            __result = HiloUi.EnHilo;
            return false;
        }

        static bool InvocarEnHiloPrincipal(Action action)
        {
            HiloUi.Poner(action);
            return false;
        }

        /// <summary>A picked or captured file is read from its path on the device.</summary>
        static bool AbrirArchivo(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }

        static void AntesDeConstruir(MauiAppBuilder __instance) => Plataforma.RegistrarServicios(__instance.Services);
    }

    /// <summary>
    /// The phone's network: with Dispositivo.RedLenta, each request of HttpClient stops where it
    /// starts with the exception that HttpClient throws when its timeout passes.
    /// </summary>
    class Red : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, (nombre, a, b) => Dispositivo.RedLenta);
            }
        }

        public void OnNext(KeyValuePair<string, object> evento) => throw new TaskCanceledException("Sin respuesta de la red", new TimeoutException());

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    class Almacen : ISecureStorage
    {
        // Android reads its encrypted preferences off the UI thread: the caller resumes later.
        public Task<string> GetAsync(string key) => Task.Run(() => Dispositivo.Almacen.TryGetValue(key, out var valor) ? valor : null);

        public Task SetAsync(string key, string value)
        {
            Dispositivo.Almacen[key] = value ?? throw new ArgumentNullException(nameof(value));
            return Task.CompletedTask;
        }

        public bool Remove(string key) => Dispositivo.Almacen.TryRemove(key, out _);

        public void RemoveAll() => Dispositivo.Almacen.Clear();
    }

    class Camara : IMediaPicker
    {
        public bool IsCaptureSupported => true;

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Tomar();

        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Tomar();

        /// <summary>As on Android, the camera opens only with its permission granted.</summary>
        static Task<FileResult> Tomar() => Dispositivo.Permisos == PermissionStatus.Granted ? Dispositivo.Capturar(Dispositivo.Camara)
            : Task.FromException<FileResult>(new PermissionException("Camera permission was not granted: " + Dispositivo.Permisos));

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Dispositivo.Capturar(Dispositivo.Archivos);

        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Dispositivo.Capturar(Dispositivo.Archivos);

        /// <summary>
        /// Picking several items gives a list of one, from a single pick.
        /// </summary>
        public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => new List<FileResult> { await PickPhotoAsync(options) };

        public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => new List<FileResult> { await PickVideoAsync(options) };
    }

    class SelectorArchivos : IFilePicker
    {
        public Task<FileResult> PickAsync(PickOptions options = null) => Dispositivo.Capturar(Dispositivo.Archivos);

        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => new[] { await PickAsync(options) };
    }

    class Lanzador : ILauncher
    {
        /// <summary>
        /// Every URI is reported openable, whereas Android's launcher asks whether some app can
        /// handle it. Opening only queues the URI or path in Dispositivo.Abiertos and reports
        /// success.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            Dispositivo.Abiertos.Enqueue(uri.OriginalString);
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            Dispositivo.Abiertos.Enqueue(request.File.FullPath);
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    class Marcador : IPhoneDialer
    {
        public bool IsSupported => true;

        public void Open(string number) => Dispositivo.Marcados.Enqueue(number);
    }

    class Ubicacion : IGeolocation
    {
        public bool IsListeningForeground => false;
        public bool IsEnabled => Dispositivo.Posicion != null;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Dispositivo.Posicion?.Ubicacion);

        /// <summary>
        /// The request's accuracy and timeout and the cancellation token are ignored. The answer is
        /// the last known position, or null when Dispositivo.Posicion is unset.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => GetLastKnownLocationAsync();

        /// <summary>
        /// Foreground listening never starts and both events drop every handler, so LocationChanged
        /// is never raised.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

        public void StopListeningForeground()
        {
        }
    }

    class Geocodificador : IGeocoding
    {
        public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var lugar = Dispositivo.Posicion;
            // Unlike Android's geocoder, only Dispositivo.Posicion is known. Coordinates within
            // 0.5 degrees of it in both latitude and longitude give its one placemark, and
            // anything else gives none.
            IEnumerable<Placemark> lugares = lugar == null || Math.Abs(lugar.Ubicacion.Latitude - latitude) > 0.5 || Math.Abs(lugar.Ubicacion.Longitude - longitude) > 0.5
                ? Array.Empty<Placemark>()
                : new[] { new Placemark { Location = lugar.Ubicacion, Locality = lugar.Ciudad, CountryName = lugar.Pais } };
            return Task.FromResult(lugares);
        }

        public Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var lugar = Dispositivo.Posicion;
            IEnumerable<Location> ubicaciones = lugar != null && address.Contains(lugar.Ciudad, StringComparison.OrdinalIgnoreCase) ? new[] { lugar.Ubicacion } : Array.Empty<Location>();
            return Task.FromResult(ubicaciones);
        }
    }

    class SistemaArchivos : IFileSystem
    {
        public string CacheDirectory => Carpeta("cache");

        public string AppDataDirectory => Carpeta("files");

        static string Carpeta(string nombre)
        {
            var ruta = Path.Combine(Path.GetTempPath(), "evmetro-dispositivo", nombre);
            Directory.CreateDirectory(ruta);
            return ruta;
        }

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Ruta(filename)));

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Ruta(filename)));

        /// <summary>The app's raw assets, copied beside its assembly under Resources/Raw.</summary>
        static string Ruta(string filename) => Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", filename);
    }
}
