/*
 * Groups the request and reply shapes for registration, login and token confirmation as nested
 * classes inside an otherwise empty Login class. Other files, such as ModelSeguridad, import the
 * nested types with a using static directive.
 */
using System.ComponentModel.DataAnnotations;

namespace EvmeTro.Models
{
    public class Login
    {
        public Login() { }
        public class RegisterBindingModel
        {
            [Required]
            public string NombreCompleto { get; set; }
            [Required]
            public string Celular { get; set; }
            [Required]
            public string Email { get; set; }

            /// <summary>
            /// The Required attributes take effect only where model validation runs.
            /// ConfirmPassword has only a DataType hint, so validation treats it as optional.
            /// </summary>
            [Required]
            [DataType(DataType.Password)]
            public string Password { get; set; }

            [DataType(DataType.Password)]
           
            public string ConfirmPassword { get; set; }
        }
        public class LogeoRegistro
        {
            public int Token { get; set; }
            public string TokenUser { get; set; }
        }
        public class Logeo
        {
            public string Correo { get; set; }
            public string Contraseña { get; set; }
           

        }
        public class Respuesta
        {
            public bool Exito { get; set; }
            public string Mensaje { get; set; }

        }



    }
}
