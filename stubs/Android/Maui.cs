// Stand-in for MAUI's Android half (MauiApplication, MauiAppCompatActivity) and for the platform
// under it: here nothing is drawn. Every element gets a headless handler built on the app's
// services, work runs on one UI thread, navigation requests are answered at once, the current
// Shell content is realized so that its page appears, and alerts are answered by the device's user.
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Simulado;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        /// <summary>
        /// The handle and ownership arguments are ignored here, whereas MAUI passes them on to
        /// Android's Application base class.
        /// </summary>
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
            Current = this;
            Context = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>
        /// This stub builds the app on its own UI thread and never calls the base OnCreate, which
        /// MAUI's calls after building the app.
        /// </summary>
        public override void OnCreate()
        {
            Plataforma.Preparar();
            HiloUi.NuevoProceso();
            Dispositivo.Actividad = null;
            HiloUi.Ejecutar(() =>
            {
                var mauiApp = CreateMauiApp();
                Services = mauiApp.Services;
                Application = Services.GetRequiredService<IApplication>();
            });
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        public Microsoft.Maui.Controls.Window Ventana { get; private set; }

        /// <summary>
        /// MAUI's OnCreate overrides Activity's and calls the base. Here it is a new virtual method
        /// with no base call, run only through Crear.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            HiloUi.Ejecutar(() =>
            {
                var contexto = new MauiContext(MauiApplication.Current.Services);
                Ventana = (Microsoft.Maui.Controls.Window)MauiApplication.Current.Application.CreateWindow(new ActivationState(contexto));
                Plataforma.Abrir(Ventana, contexto);
            });
        }

        /// <summary>
        /// Empty here, whereas MAUI's raises the registered Android OnNewIntent lifecycle events.
        /// </summary>
        protected virtual void OnNewIntent(Intent intent)
        {
        }

        internal void Crear(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        internal void Entregar(Intent intent)
        {
            Intent = intent;
            HiloUi.Ejecutar(() => OnNewIntent(intent));
        }
    }
}

namespace Android.Simulado
{
    /// <summary>The app's UI thread: every handler, await and dispatch runs here, one at a time.</summary>
    public sealed class HiloUi : SynchronizationContext
    {
        static readonly BlockingCollection<Action> cola = new BlockingCollection<Action>();
        static HiloUi contexto = new HiloUi();
        static Thread hilo;

        public static bool EnHilo => Thread.CurrentThread == hilo;

        internal static void Iniciar()
        {
            if (hilo != null)
            {
                return;
            }
            hilo = new Thread(() =>
            {
                foreach (var accion in cola.GetConsumingEnumerable())
                {
                    SetSynchronizationContext(contexto);
                    try
                    {
                        accion();
                    }
                    catch (Exception ex)
                    {
                        Dispositivo.Registrar(ex);
                    }
                }
            })
            { IsBackground = true, Name = "UI" };
            hilo.Start();
        }

        public static void Poner(Action accion) => cola.Add(accion);

        /// <summary>
        /// A new start of the app is a new process: what the previous one still awaited never
        /// resumes, as when Android kills a process.
        /// </summary>
        internal static void NuevoProceso() => contexto = new HiloUi();

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static T Ejecutar<T>(Func<T> funcion)
        {
            if (EnHilo)
            {
                return funcion();
            }
            var resultado = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            cola.Add(() =>
            {
                try
                {
                    resultado.SetResult(funcion());
                }
                catch (Exception ex)
                {
                    resultado.SetException(ex);
                }
            });
            return resultado.Task.GetAwaiter().GetResult();
        }

        public static void Ejecutar(Action accion) => Ejecutar<object>(() =>
        {
            accion();
            return null;
        });

        public override void Post(SendOrPostCallback d, object state) => cola.Add(() =>
        {
            if (this == contexto)
            {
                d(state);
            }
        });

        public override void Send(SendOrPostCallback d, object state) => Ejecutar(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    class Despachador : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !HiloUi.EnHilo;

        public bool Dispatch(Action action)
        {
            HiloUi.Poner(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => HiloUi.Poner(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Temporizador();

        public IDispatcher GetForCurrentThread() => this;
    }

    class Temporizador : IDispatcherTimer
    {
        Timer reloj;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => reloj != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            reloj = new Timer(_ => HiloUi.Poner(() =>
            {
                if (!IsRunning)
                {
                    return;
                }
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            reloj?.Dispose();
            reloj = null;
        }
    }

    class ManejadorVista : ViewHandler<IView, object>
    {
        static readonly PropertyMapper<IView, ManejadorVista> propiedades = new PropertyMapper<IView, ManejadorVista>();
        static readonly CommandMapper<IView, ManejadorVista> comandos = new CommandMapper<IView, ManejadorVista>
        {
            ["RequestNavigation"] = (h, v, a) => Plataforma.Navegar(v, a)
        };

        public ManejadorVista() : base(propiedades, comandos)
        {
        }

        protected override object CreatePlatformView() => new object();
    }

    class ManejadorElemento : ElementHandler<IElement, object>
    {
        static readonly PropertyMapper<IElement, ManejadorElemento> propiedades = new PropertyMapper<IElement, ManejadorElemento>();
        static readonly CommandMapper<IElement, ManejadorElemento> comandos = new CommandMapper<IElement, ManejadorElemento>
        {
            ["RequestNavigation"] = (h, v, a) => Plataforma.Navegar(v, a)
        };

        public ManejadorElemento() : base(propiedades, comandos)
        {
        }

        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>Android's sizes for the named font sizes, in device-independent units.</summary>
    class TamanosFuente : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Caption => 12,
            NamedSize.Header => 14,
            _ => 16
        };
    }

    public static class Plataforma
    {
        static bool preparada;
        internal static IMauiContext Contexto;
        public static Microsoft.Maui.Controls.Window Ventana { get; private set; }

        internal static void Preparar()
        {
            if (preparada)
            {
                return;
            }
            preparada = true;
            HiloUi.Iniciar();
            DispatcherProvider.SetCurrent(new Despachador());
            DependencyService.RegisterSingleton<IFontNamedSizeService>(new TamanosFuente());
            Servicios.Instalar();
        }

        /// <summary>Adds the platform's alert answers to the app's services, as the phone's platform does.</summary>
        internal static void RegistrarServicios(IServiceCollection servicios)
        {
            // Only the alert goes to Dispositivo. The action sheet is answered at once with its
            // cancel text and the prompt with null, where the phone shows them and waits for the
            // user.
            servicios.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (s, k) => (pagina, args) => Dispositivo.Alertar(args.Title, args.Message, args.Accept, args.Cancel));
            servicios.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (s, k) => (pagina, args) => Task.FromResult(args.Cancel));
            servicios.AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt", (s, k) => (pagina, args) => Task.FromResult<string>(null));
        }

        internal static void Abrir(Microsoft.Maui.Controls.Window ventana, IMauiContext contexto)
        {
            Ventana = ventana;
            Contexto = contexto;
            ventana.DescendantAdded += (s, e) => DarManejadores(e.Element);
            ventana.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Microsoft.Maui.Controls.Window.Page))
                {
                    DarManejadores(ventana.Page);
                    Mostrar(ventana.Page);
                }
            };
            // As on a phone, the application has a handler too: an element that has left the window
            // (a replaced page) still finds the animation manager through it.
            DarManejador((Element)MauiApplication.Current.Application);
            DarManejador(ventana);
            DarManejadores(ventana.Page);
            ((IWindow)ventana).Created();
            ((IWindow)ventana).Activated();
            ((IWindow)ventana).Resumed();
            Mostrar(ventana.Page);
        }

        static void Mostrar(Page pagina)
        {
            if (pagina is Shell shell)
            {
                shell.Navigated -= AlNavegar;
                shell.Navigated += AlNavegar;
                shell.PropertyChanged -= AlCambiarEstado;
                shell.PropertyChanged += AlCambiarEstado;
                RealizarContenido(shell);
            }
        }

        static void AlNavegar(object sender, ShellNavigatedEventArgs e) => RealizarContenido((Shell)sender);

        // A tab or top tab chosen without GoToAsync changes the shell's state but raises no Navigated here.
        static void AlCambiarEstado(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
            {
                RealizarContenido((Shell)sender);
            }
        }

        static void RealizarContenido(Shell shell)
        {
            var contenido = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (contenido != null)
            {
                var pagina = ((IShellContentController)contenido).GetOrCreateContent();
                DarManejadores(pagina);
            }
        }

        static void DarManejadores(Element elemento)
        {
            if (elemento == null)
            {
                return;
            }
            DarManejador(elemento);
            foreach (var hijo in ((IElementController)elemento).LogicalChildren.ToList())
            {
                DarManejadores(hijo);
            }
        }

        static void DarManejador(Element elemento)
        {
            if (elemento.Handler != null || Contexto == null)
            {
                return;
            }
            IElementHandler manejador = elemento is IView ? new ManejadorVista() : new ManejadorElemento();
            manejador.SetMauiContext(Contexto);
            elemento.Handler = manejador;
        }

        /// <summary>
        /// A navigation request is reported finished at once with the stack it asked for, with no
        /// animation or platform pages in between.
        /// </summary>
        internal static void Navegar(object vista, object argumento)
        {
            if (vista is IStackNavigation navegacion && argumento is NavigationRequest solicitud)
            {
                navegacion.NavigationFinished(solicitud.NavigationStack);
            }
        }
    }
}
