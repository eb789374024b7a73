namespace EvmeTro
{
    /// <summary>
    /// Android resource ids of Platforms/Android/Resources, as aapt numbers them on a phone build.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int logo = 0x7f080000;
        }
    }
}
