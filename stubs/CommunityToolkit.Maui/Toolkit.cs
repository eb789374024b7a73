// Stand-in for the CommunityToolkit.Maui package: the builder call, Popup with ShowPopupAsync and
// Toast, written from the app's calls. Toasts shown and popups open are kept where a test can read them.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// This stub returns the builder unchanged, while the toolkit's call registers its handlers
        /// and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        public static List<string> Mostrados { get; } = new List<string>();

        public string Text { get; private set; }

        /// <summary>
        /// This stub ignores duration and textSize, while the toolkit's toast uses them for display
        /// time and text size.
        /// </summary>
        public static IToast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { Text = text };

        public Task Show(CancellationToken token = default)
        {
            lock (Mostrados)
            {
                Mostrados.Add(Text);
            }
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public static List<Popup> Abiertos { get; } = new List<Popup>();

        readonly TaskCompletionSource<object> cerrado = new TaskCompletionSource<object>();

        internal Task<object> Cerrado => cerrado.Task;

        public void Close(object result = null)
        {
            lock (Abiertos)
            {
                Abiertos.Remove(this);
            }
            cerrado.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static Task<object> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Parent = page;
            lock (Popup.Abiertos)
            {
                Popup.Abiertos.Add(popup);
            }
            return popup.Cerrado;
        }
    }
}
