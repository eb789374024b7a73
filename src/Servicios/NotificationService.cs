/*
 * Builds and posts one Android notification whose channel, importance and styling follow the alert
 * level. Tapping it opens MainActivity with the internal route as an intent extra. On Android 8.0
 * and later it first creates the channel for the level. It then wraps the intent in a
 * PendingIntent and posts the notification under a random id.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using EvmeTro.Models;

namespace EvmeTro.Servicios
{
    public static class NotificationService
    {
        public static void ShowNotification(string title, string message, NivelAlerta nivel = NivelAlerta.Info, string rutaInterna = "//Home")
        {
            Context context = global::Android.App.Application.Context;
            // One channel per level: Android keeps a channel's importance once it is created.
            string channelId = "default_channel_" + nivel;

            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);

            // Canal para Android 8.0+
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // Any level outside the three listed falls back to Default importance.
                var importance = nivel switch
                {
                    NivelAlerta.Info => NotificationImportance.Default,
                    NivelAlerta.Alerta => NotificationImportance.High,
                    NivelAlerta.Critico => NotificationImportance.Max,
                    _ => NotificationImportance.Default,
                };
                var channel = new NotificationChannel(channelId, "Notificaciones EvmeTro", importance);
                notificationManager.CreateNotificationChannel(channel);
            }

            var intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra("rutaInterna", rutaInterna);
            // NewTask is needed because the activity is started from the application context, not
            // from an activity. ClearTop clears activities stacked above an existing MainActivity
            // instead of adding another.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            // Its own request code, so that each notification keeps its route.
            int id = new Random().Next();
            // Android 12 and later require the Immutable or Mutable flag on a PendingIntent, and
            // Immutable is used here.
            var pendingIntent = PendingIntent.GetActivity(
                context,
                id,
                intent,
                PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            


            var builder = new NotificationCompat.Builder(context, channelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.logo)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            // Critical alerts also get a red accent and the default sound, vibration and lights.
            if (nivel == NivelAlerta.Critico)
            {
                builder.SetColor(global::Android.Graphics.Color.Red.ToArgb());
                builder.SetDefaults(NotificationCompat.DefaultAll);
            }

            // The random id also serves as the notification id, so two calls that draw the same
            // number replace each other.
            notificationManager.Notify(id, builder.Build());
        }
    }
}
