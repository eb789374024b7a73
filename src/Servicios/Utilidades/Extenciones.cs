using System.IO;
using Microsoft.Maui.Controls;
using QRCoder;

namespace EvmeTro.Servicios.Utilidades
{
    public static class Extenciones
    {
        /// <summary>
        /// A QR code of the text as a PNG image source.
        /// </summary>
        public static ImageSource GenerarQR(string texto)
        {
            using var generador = new QRCodeGenerator();
            using var datos = generador.CreateQrCode(texto, QRCodeGenerator.ECCLevel.Q);
            byte[] png = new PngByteQRCode(datos).GetGraphic(20);
            return ImageSource.FromStream(() => new MemoryStream(png));
        }
    }
}
