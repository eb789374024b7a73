// Stand-in for the phone itself: the device's state (stored values, camera and file picker, opened
// links, dialled numbers, position, permissions, alerts, notifications, toasts) and what a person
// does with its screen: read it, type, tap, pick, answer, go back, leave the app and come back.
using System.Collections.Concurrent;
using System.Globalization;
using Android.App;
using Android.Content;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;

namespace Android.Simulado
{
    public class Lugar
    {
        public Location Ubicacion { get; set; }
        public string Ciudad { get; set; }
        public string Pais { get; set; }
    }

    public class Alerta
    {
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
        public string Aceptar { get; set; }
        public string Cancelar { get; set; }
        public bool Respuesta { get; set; }

        public override string ToString() => Titulo + ": " + Mensaje;
    }

    public static class Dispositivo
    {
        public static ConcurrentDictionary<string, string> Almacen { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>Files the user hands the camera, one a capture; a null entry cancels it.</summary>
        public static ConcurrentQueue<string> Camara { get; } = new ConcurrentQueue<string>();
        /// <summary>Files the user picks in the file picker, one a pick; a null entry cancels it.</summary>
        public static ConcurrentQueue<string> Archivos { get; } = new ConcurrentQueue<string>();
        public static ConcurrentQueue<string> Abiertos { get; } = new ConcurrentQueue<string>();
        public static ConcurrentQueue<string> Marcados { get; } = new ConcurrentQueue<string>();
        /// <summary>How the user answers the next alerts that ask (accept when empty).</summary>
        public static ConcurrentQueue<bool> Respuestas { get; } = new ConcurrentQueue<bool>();
        public static List<Alerta> Alertas { get; } = new List<Alerta>();
        public static List<Notification> Notificaciones { get; } = new List<Notification>();
        public static ConcurrentDictionary<string, NotificationChannel> Canales { get; } = new ConcurrentDictionary<string, NotificationChannel>();
        public static List<Exception> Fallos { get; } = new List<Exception>();
        public static Lugar Posicion { get; set; }
        public static PermissionStatus Permisos { get; set; } = PermissionStatus.Granted;
        /// <summary>A network so slow that every request of the app times out.</summary>
        public static bool RedLenta { get; set; }
        public static List<string> Toasts => Toast.Mostrados;
        public static Activity Actividad { get; internal set; }

        /// <summary>A new phone: every stored value, queue and record emptied.</summary>
        public static void Reiniciar()
        {
            HiloUi.NuevoProceso();
            Almacen.Clear();
            Camara.Clear();
            Archivos.Clear();
            Abiertos.Clear();
            Marcados.Clear();
            Respuestas.Clear();
            lock (Alertas) Alertas.Clear();
            lock (Notificaciones) Notificaciones.Clear();
            lock (Fallos) Fallos.Clear();
            lock (Toast.Mostrados) Toast.Mostrados.Clear();
            lock (Popup.Abiertos) Popup.Abiertos.Clear();
            Canales.Clear();
            lock (PendingIntent.Registrados) PendingIntent.Registrados.Clear();
            Posicion = null;
            Permisos = PermissionStatus.Granted;
            RedLenta = false;
            CultureInfo.DefaultThreadCurrentCulture = null;
            Actividad = null;
        }

        internal static void Registrar(Exception ex)
        {
            lock (Fallos) Fallos.Add(ex);
            Console.Error.WriteLine("[dispositivo] fallo en la app: " + ex);
        }

        internal static Task<bool> Alertar(string titulo, string mensaje, string aceptar, string cancelar)
        {
            var alerta = new Alerta { Titulo = titulo, Mensaje = mensaje, Aceptar = aceptar, Cancelar = cancelar, Respuesta = true };
            // The alert is answered at once and never waits for a tap, unlike MAUI's DisplayAlert.
            // Only alerts with both buttons take a queued answer, so a one-button alert always
            // records true and leaves the queue for the next alert that asks.
            if (cancelar != null && aceptar != null && Respuestas.TryDequeue(out var respuesta))
            {
                alerta.Respuesta = respuesta;
            }
            lock (Alertas) Alertas.Add(alerta);
            return Task.FromResult(alerta.Respuesta);
        }

        internal static Task<FileResult> Capturar(ConcurrentQueue<string> cola) =>
            Task.FromResult(cola.TryDequeue(out var ruta) && ruta != null ? new FileResult(ruta) : null);

        /// <summary>Android opens an activity of the app: created, or handed the intent when it runs.</summary>
        public static void Lanzar(Intent intent)
        {
            // The intent's flags are ignored here: an open activity of the same type always gets
            // the intent through Entregar, and any other type is created and replaces Actividad
            // with no back stack, whereas on Android launch mode and flags decide.
            if (Actividad is Microsoft.Maui.MauiAppCompatActivity abierta && abierta.GetType() == intent.Tipo)
            {
                abierta.Entregar(intent);
                return;
            }
            var actividad = (Microsoft.Maui.MauiAppCompatActivity)Activator.CreateInstance(intent.Tipo);
            Actividad = actividad;
            actividad.Crear(intent);
        }

        public static void TocarNotificacion(Notification notificacion)
        {
            // Every tap removes the notification here, whatever its AutoCancelar; Android removes
            // it on tap only when auto-cancel is set.
            lock (Notificaciones) Notificaciones.Remove(notificacion);
            Lanzar(notificacion.Intencion.Intent);
        }

        public static void SegundoPlano() => HiloUi.Ejecutar(() => ((IWindow)Plataforma.Ventana).Stopped());

        public static void PrimerPlano() => HiloUi.Ejecutar(() =>
        {
            ((IWindow)Plataforma.Ventana).Resumed();
        });

        // ---- The screen ----

        /// <summary>The page the person sees now.</summary>
        public static Page Pagina => HiloUi.Ejecutar(() => Actual(Plataforma.Ventana?.Page));

        static Page Actual(Page pagina)
        {
            var modales = pagina?.Navigation.ModalStack;
            if (modales != null && modales.Count > 0)
            {
                return Actual(modales[modales.Count - 1]);
            }
            return pagina switch
            {
                Shell shell => shell.CurrentPage == null ? shell : Actual(shell.CurrentPage),
                NavigationPage navegacion => Actual(navegacion.CurrentPage),
                FlyoutPage flyout => Actual(flyout.Detail),
                _ => pagina
            };
        }

        /// <summary>What is on the screen: open popups over the page, the menu when it is open.</summary>
        static List<Element> Raices()
        {
            var raices = new List<Element>();
            lock (Popup.Abiertos) raices.AddRange(Popup.Abiertos.AsEnumerable().Reverse());
            if (Plataforma.Ventana?.Page is Shell shell && shell.FlyoutIsPresented)
            {
                raices.Add(shell);
                return raices;
            }
            var pagina = Actual(Plataforma.Ventana?.Page);
            if (pagina != null)
            {
                raices.Add(pagina);
            }
            return raices;
        }

        /// <summary>The visible text of the screen, one piece a line.</summary>
        public static string Texto() => HiloUi.Ejecutar(() =>
        {
            var lineas = new List<string>();
            foreach (var raiz in Raices())
            {
                foreach (var (elemento, texto) in Visibles(raiz))
                {
                    if (!string.IsNullOrWhiteSpace(texto))
                    {
                        lineas.Add(texto);
                    }
                }
            }
            return string.Join("\n", lineas);
        });

        /// <summary>Every visible element with its text, in reading order.</summary>
        static IEnumerable<(Element, string)> Visibles(Element elemento)
        {
            if (elemento is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            switch (elemento)
            {
                case Shell shell:
                    if (shell.FlyoutIsPresented)
                    {
                        if (shell.FlyoutHeader is Element cabecera)
                        {
                            foreach (var par in Visibles(cabecera)) yield return par;
                        }
                        foreach (var item in shell.Items)
                        {
                            yield return (item, item.Title);
                        }
                    }
                    yield break;
                case Page pagina:
                    yield return (pagina, pagina.Title);
                    foreach (var barra in pagina.ToolbarItems)
                    {
                        yield return (barra, barra.Text);
                    }
                    break;
                case Label etiqueta:
                    yield return (etiqueta, etiqueta.FormattedText?.ToString() ?? etiqueta.Text);
                    yield break;
                case Button boton:
                    yield return (boton, boton.Text);
                    yield break;
                case Entry entrada:
                    yield return (entrada, string.IsNullOrEmpty(entrada.Text) ? entrada.Placeholder : entrada.IsPassword ? new string('•', entrada.Text.Length) : entrada.Text);
                    yield break;
                case Editor editor:
                    yield return (editor, string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text);
                    yield break;
                case Picker selector:
                    yield return (selector, selector.SelectedIndex >= 0 ? selector.Items[selector.SelectedIndex] : selector.Title);
                    yield break;
                case DatePicker fecha:
                    yield return (fecha, fecha.Date?.ToString(string.IsNullOrEmpty(fecha.Format) ? "d" : fecha.Format));
                    yield break;
                case RadioButton radio:
                    yield return (radio, radio.Content?.ToString());
                    yield break;
                case ListView lista:
                    foreach (var celda in Celdas(lista))
                    {
                        foreach (var par in Visibles(celda)) yield return par;
                    }
                    yield break;
                case ItemsView coleccion:
                    foreach (var (item, vista) in Elementos(coleccion))
                    {
                        foreach (var par in Visibles(vista)) yield return par;
                    }
                    yield break;
                case TextCell celdaTexto:
                    yield return (celdaTexto, celdaTexto.Text);
                    yield return (celdaTexto, celdaTexto.Detail);
                    yield break;
                case ViewCell celdaVista:
                    foreach (var par in Visibles(celdaVista.View)) yield return par;
                    yield break;
                case SwipeView deslizable:
                    foreach (var par in Visibles(deslizable.Content)) yield return par;
                    foreach (var lado in new[] { deslizable.LeftItems, deslizable.RightItems, deslizable.TopItems, deslizable.BottomItems })
                    {
                        foreach (var accion in lado.OfType<SwipeItem>())
                        {
                            yield return (accion, accion.Text);
                        }
                    }
                    yield break;
            }
            if (elemento is IVisualTreeElement arbol)
            {
                foreach (var hijo in arbol.GetVisualChildren().OfType<Element>().ToList())
                {
                    foreach (var par in Visibles(hijo)) yield return par;
                }
            }
        }

        static IEnumerable<Cell> Celdas(ListView lista)
        {
            var plantillas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            for (int i = 0; i < plantillas.Count; i++)
            {
                yield return plantillas[i];
            }
        }

        /// <summary>A collection's items, each drawn with its template as the phone would draw it.</summary>
        static IEnumerable<(object, View)> Elementos(ItemsView coleccion)
        {
            if (coleccion.ItemsSource == null)
            {
                yield break;
            }
            foreach (var item in coleccion.ItemsSource)
            {
                var plantilla = coleccion.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, coleccion) : coleccion.ItemTemplate;
                var vista = plantilla?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                vista.BindingContext = item;
                yield return (item, vista);
            }
        }

        static Element Buscar(string nombre, Func<Element, string, bool> coincide)
        {
            foreach (var raiz in Raices())
            {
                if (raiz is Element conNombre && conNombre.FindByName(nombre) is Element encontrado && Visible(encontrado))
                {
                    return encontrado;
                }
                foreach (var (elemento, texto) in Visibles(raiz))
                {
                    if (coincide(elemento, texto))
                    {
                        return elemento;
                    }
                }
            }
            return null;
        }

        static bool Visible(Element elemento)
        {
            for (var e = elemento; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        static bool Igual(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Types into the entry with that name or placeholder.</summary>
        public static void Escribir(string campo, string texto) => HiloUi.Ejecutar(() =>
        {
            var elemento = Buscar(campo, (e, t) => (e is Entry en && Igual(en.Placeholder, campo)) || (e is Editor ed && Igual(ed.Placeholder, campo)));
            switch (elemento)
            {
                case Entry entrada:
                    entrada.Text = texto;
                    break;
                case Editor editor:
                    editor.Text = texto;
                    break;
                default:
                    throw new InvalidOperationException($"No hay campo «{campo}» en la pantalla:\n{Texto()}");
            }
        });

        /// <summary>Taps what shows that text (or has that name): a button, a cell, a list item, a menu or tab, a swipe action, a picture by its file name.</summary>
        public static void Tocar(string texto) => HiloUi.Ejecutar(() =>
        {
            if (Plataforma.Ventana?.Page is Shell shell && TocarShell(shell, texto))
            {
                return;
            }
            var elemento = Buscar(texto, (e, t) => Igual(t, texto) && Tocable(e)) ?? Imagen(texto);
            if (elemento == null)
            {
                throw new InvalidOperationException($"No hay «{texto}» que tocar en la pantalla:\n{Texto()}");
            }
            TocarElemento(elemento);
        });

        /// <summary>A tappable picture, known by its file name (the end of its source).</summary>
        static Element Imagen(string archivo) => Raices().SelectMany(Descendientes).OfType<Image>().FirstOrDefault(i => Visible(i) && Gestos(i).Any()
            && (i.Source switch { UriImageSource u => u.Uri.ToString(), FileImageSource f => f.File, _ => null })?.EndsWith(archivo, StringComparison.OrdinalIgnoreCase) == true);

        static bool Tocable(Element e) => e is Button || e is ImageButton || e is MenuItem || e is Cell || e is RadioButton || e is CheckBox
            || Gestos(e).Any() || EnLista(e);

        static bool EnLista(Element e)
        {
            for (var v = e; v != null; v = v.Parent)
            {
                if (v is Cell || v is ItemsView)
                {
                    return true;
                }
            }
            // A collection's item drawn from its template: the root of the item has no parent.
            var raiz = e;
            while (raiz.Parent != null)
            {
                raiz = raiz.Parent;
            }
            return raiz.BindingContext != null;
        }

        static IEnumerable<TapGestureRecognizer> Gestos(Element e)
        {
            for (var v = e; v != null && !(v is Page); v = v.Parent)
            {
                if (v is View vista && vista.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } gestos)
                {
                    return gestos;
                }
            }
            return Array.Empty<TapGestureRecognizer>();
        }

        static void TocarElemento(Element elemento)
        {
            switch (elemento)
            {
                case IButton boton:
                    boton.Pressed();
                    boton.Released();
                    boton.Clicked();
                    return;
                case SwipeItem deslizar:
                    ((Microsoft.Maui.ISwipeItem)deslizar).OnInvoked();
                    return;
                case MenuItem menu:
                    ((IMenuItemController)menu).Activate();
                    return;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return;
                case CheckBox casilla:
                    casilla.IsChecked = !casilla.IsChecked;
                    return;
            }
            foreach (var raiz in Raices())
            {
                if (TocarEnLista(raiz, elemento))
                {
                    return;
                }
            }
            for (var v = elemento; v != null && !(v is Page); v = v.Parent)
            {
                if (v is View vista && vista.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesto)
                {
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                        .Invoke(gesto, new object[] { vista, null });
                    return;
                }
            }
            throw new InvalidOperationException("No se puede tocar " + elemento);
        }

        /// <summary>A tap on a row of a list: the ListView's tapped and selected item, or the collection's selection.</summary>
        static bool TocarEnLista(Element raiz, Element objetivo)
        {
            foreach (var lista in Descendientes(raiz).OfType<ListView>())
            {
                var celdas = Celdas(lista).ToList();
                for (int i = 0; i < celdas.Count; i++)
                {
                    if (celdas[i] == objetivo || Visibles(celdas[i]).Any(p => p.Item1 == objetivo))
                    {
                        lista.NotifyRowTapped(i, celdas[i]);
                        return true;
                    }
                }
            }
            foreach (var coleccion in Descendientes(raiz).OfType<SelectableItemsView>())
            {
                foreach (var (item, vista) in Elementos(coleccion))
                {
                    if (Visibles(vista).Any(p => objetivo is IVisualTreeElement && p.Item2 == Texto(objetivo)))
                    {
                        coleccion.SelectedItem = item;
                        return true;
                    }
                }
            }
            return false;
        }

        static string Texto(Element e) => e switch
        {
            Label l => l.Text,
            Button b => b.Text,
            _ => null
        };

        static IEnumerable<Element> Descendientes(Element elemento)
        {
            yield return elemento;
            if (elemento is IVisualTreeElement arbol)
            {
                foreach (var hijo in arbol.GetVisualChildren().OfType<Element>().ToList())
                {
                    foreach (var d in Descendientes(hijo)) yield return d;
                }
            }
        }

        /// <summary>The shell's own surfaces: flyout items and menu items, tabs, top tabs.</summary>
        static bool TocarShell(Shell shell, string texto)
        {
            if (shell.FlyoutIsPresented)
            {
                foreach (var item in shell.Items)
                {
                    if (Igual(item.Title, texto))
                    {
                        shell.FlyoutIsPresented = false;
                        var menu = item.GetType().GetProperty("MenuItem")?.GetValue(item) as MenuItem;
                        if (menu != null)
                        {
                            ((IMenuItemController)menu).Activate();
                        }
                        else
                        {
                            shell.CurrentItem = item;
                        }
                        return true;
                    }
                }
                return false;
            }
            if (shell.CurrentItem == null || shell.CurrentItem.CurrentItem?.Stack.Count > 1)
            {
                return false;
            }
            foreach (var seccion in shell.CurrentItem.Items)
            {
                if (shell.CurrentItem.Items.Count > 1 && Igual(seccion.Title, texto))
                {
                    shell.CurrentItem.CurrentItem = seccion;
                    return true;
                }
            }
            var actual = shell.CurrentItem.CurrentItem;
            if (actual != null && actual.Items.Count > 1)
            {
                foreach (var contenido in actual.Items)
                {
                    if (Igual(contenido.Title, texto))
                    {
                        actual.CurrentItem = contenido;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Opens the shell's menu (flyout).</summary>
        public static void AbrirMenu() => HiloUi.Ejecutar(() => ((Shell)Plataforma.Ventana.Page).FlyoutIsPresented = true);

        /// <summary>Picks the item with that text in the picker with that name or title.</summary>
        public static void Elegir(string selector, string item) => HiloUi.Ejecutar(() =>
        {
            var picker = Buscar(selector, (e, t) => e is Picker p && Igual(p.Title, selector)) as Picker
                ?? throw new InvalidOperationException($"No hay selector «{selector}» en la pantalla:\n{Texto()}");
            var indice = picker.Items.ToList().FindIndex(i => Igual(i, item));
            if (indice < 0)
            {
                throw new InvalidOperationException($"«{selector}» no ofrece «{item}»: {string.Join(", ", picker.Items)}");
            }
            picker.SelectedIndex = indice;
        });

        /// <summary>Picks a date in the date picker with that name.</summary>
        public static void ElegirFecha(string selector, DateTime fecha) => HiloUi.Ejecutar(() =>
        {
            var picker = Buscar(selector, (e, t) => false) as DatePicker
                ?? throw new InvalidOperationException($"No hay fecha «{selector}» en la pantalla:\n{Texto()}");
            picker.Date = fecha;
        });

        /// <summary>Closes the popup on top.</summary>
        public static void CerrarPopup() => HiloUi.Ejecutar(() =>
        {
            Popup popup;
            lock (Popup.Abiertos) popup = Popup.Abiertos.LastOrDefault();
            popup?.Close();
        });

        /// <summary>The back button.</summary>
        public static void Atras() => HiloUi.Ejecutar(() =>
        {
            var ventana = Plataforma.Ventana.Page;
            // With no modal open and a root page that is neither a Shell nor a NavigationPage, the
            // back press does nothing here, while on Android it would leave the activity.
            if (ventana.Navigation.ModalStack.Count > 0)
            {
                ventana.Navigation.PopModalAsync();
            }
            else if (ventana is Shell shell)
            {
                shell.GoToAsync("..");
            }
            else if (ventana is NavigationPage navegacion)
            {
                navegacion.PopAsync();
            }
        });

        /// <summary>Waits until the condition holds on the UI thread, or fails with what the screen shows.</summary>
        public static void Esperar(Func<bool> condicion, string que, int segundos = 20)
        {
            var limite = DateTime.UtcNow.AddSeconds(segundos);
            while (!HiloUi.Ejecutar(condicion))
            {
                if (DateTime.UtcNow > limite)
                {
                    throw new TimeoutException($"No llegó: {que}\nPantalla ({Pagina?.GetType().Name}):\n{Texto()}\nAlertas: {string.Join(" | ", Alertas)}\nFallos: {string.Join(" | ", Fallos)}");
                }
                Thread.Sleep(25);
            }
        }

        public static void EsperarTexto(string texto, int segundos = 20) =>
            Esperar(() => Texto().Contains(texto), "el texto «" + texto + "»", segundos);

        public static void EsperarPagina<T>(int segundos = 20) where T : Page =>
            Esperar(() => Actual(Plataforma.Ventana?.Page) is T, "la página " + typeof(T).Name, segundos);

        public static Alerta EsperarAlerta(string texto, int segundos = 20)
        {
            Alerta alerta = null;
            Esperar(() =>
            {
                lock (Alertas) alerta = Alertas.FirstOrDefault(a => a.ToString().Contains(texto));
                return alerta != null;
            }, "la alerta «" + texto + "»", segundos);
            return alerta;
        }
    }
}
