// Stand-in for the phone's Android and AndroidX types that the app calls: application context,
// intents, pending intents, notification channels and the notification builder. Notifications
// posted are kept in Dispositivo, where a test can read and tap them.
using Android.Simulado;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub fixes the value at API 34, unlike Android, which reports the version of
            /// the device it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Bundle
    {
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        public int ToArgb() => argb;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public class Context
    {
    }

    public class Intent
    {
        /// <summary>
        /// The context is ignored here; Android's Intent takes the package from it to name the
        /// component.
        /// </summary>
        public Intent(Context context, Type type)
        {
            Tipo = type;
        }

        public Type Tipo { get; }

        public ActivityFlags Flags { get; private set; }

        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var valor) ? valor : null;

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// This stays null until a subclass sets it, whereas .NET for Android returns the running
        /// application's context.
        /// </summary>
        public static Context Context { get; protected set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000
    }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }

        internal static readonly Dictionary<(int, Type), PendingIntent> Registrados = new Dictionary<(int, Type), PendingIntent>();

        /// <summary>As on Android: one PendingIntent per request code and activity; UpdateCurrent hands it the new extras.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // This stub keys only on request code and activity type and never checks the flags;
            // Android matches on the intent's action, data, type, component and categories, and
            // from Android 12 throws when neither Immutable nor Mutable is given.
            lock (Registrados)
            {
                if (!Registrados.TryGetValue((requestCode, intent.Tipo), out var pendiente))
                {
                    Registrados[(requestCode, intent.Tipo)] = pendiente = new PendingIntent { Intent = intent };
                }
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    pendiente.Intent = intent;
                }
                return pendiente;
            }
        }
    }

    public class Notification
    {
        public int Id { get; set; }
        public string Canal { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public int Icono { get; set; }
        public bool AutoCancelar { get; set; }
        public int? Color { get; set; }
        public int Defaults { get; set; }
        public PendingIntent Intencion { get; set; }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Dispositivo.Canales[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            // Each call here adds another notification; on Android, a second Notify with the same
            // id replaces the one already shown.
            notification.Id = id;
            lock (Dispositivo.Notificaciones)
            {
                Dispositivo.Notificaciones.Add(notification);
            }
        }
    }

    public static class NotificationCompat
    {
        public const int DefaultAll = -1;

        public class Builder
        {
            readonly Notification notificacion;

            public Builder(Context context, string channelId)
            {
                notificacion = new Notification { Canal = channelId };
            }

            public Builder SetContentTitle(string title)
            {
                notificacion.Titulo = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notificacion.Texto = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notificacion.Icono = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notificacion.AutoCancelar = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notificacion.Intencion = intent;
                return this;
            }

            public Builder SetColor(int argb)
            {
                notificacion.Color = argb;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                notificacion.Defaults = defaults;
                return this;
            }

            /// <summary>
            /// This returns the same object on every call, unlike Android's builder, which builds a
            /// new notification each time.
            /// </summary>
            public Notification Build() => notificacion;
        }
    }
}
