/*
 * Holds one saved delivery address as a plain data object: an integer key, the owning user's id as
 * a string, contact name, the address split into parts, and a phone number.
 */
namespace EvmeTro.Models
{
    public class Direcciones
    {
        public int Id { get; set; }
        public string? Iduser { get; set; }
        public string? Nombre { get; set; }     
        public string? NombreContacto { get; set; }
        public string? Departamento { get; set; }
        public string? Ciudad { get; set; }
        public string? Barrio { get; set; }
        public string? Via { get; set; }
        public string? N { get; set; }
        /// <summary>
        /// N2, Complemento and Datos_adicionales are declared non-nullable, unlike the string
        /// fields above them.
        /// </summary>
        public string N2 { get; set; }
        public string Complemento { get; set; }
        public string Datos_adicionales { get; set; }
        public string? Telefono { get; set; }
    }
}
