// Stand-in for the Plugin.Maui.Audio package: a player that reads the sound it is given and keeps
// each sound played (its bytes) where a test can read it. No sound is made.
namespace Plugin.Maui.Audio
{
    public interface IAudioPlayer
    {
        void Play();
    }

    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        public static List<byte[]> Reproducidos { get; } = new List<byte[]>();

        public IAudioPlayer CreatePlayer(Stream audioStream)
        {
            var memoria = new MemoryStream();
            audioStream.CopyTo(memoria);
            return new Reproductor(memoria.ToArray());
        }

        class Reproductor : IAudioPlayer
        {
            readonly byte[] sonido;

            public Reproductor(byte[] sonido)
            {
                this.sonido = sonido;
            }

            public void Play()
            {
                lock (Reproducidos)
                {
                    Reproducidos.Add(sonido);
                }
            }
        }
    }
}
