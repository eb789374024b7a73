// Stand-in for the Plugin.Vibrate package: keeps each vibration asked for where a test can read it.
namespace Plugin.Vibrate
{
    public class CrossVibrate
    {
        public static CrossVibrate Current { get; } = new CrossVibrate();

        public static List<TimeSpan> Vibraciones { get; } = new List<TimeSpan>();

        public void Vibration(TimeSpan duration)
        {
            lock (Vibraciones)
            {
                Vibraciones.Add(duration);
            }
        }
    }
}
