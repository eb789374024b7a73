/*
 * Checks that Login.ComprobarFormatoEmail accepts only a whole address with a dotted domain, and
 * rejects an address inside other text, a dotless domain and empty input.
 */
using EvmeTro.Servicios;

namespace EvmeTro.Tests;

public class PruebasFormato
{
    [Fact]
    public void ComprobarFormatoEmail_acepta_solo_una_direccion_completa()
    {
        Assert.True(Login.ComprobarFormatoEmail("ana.perez@correo.example"));
        Assert.False(Login.ComprobarFormatoEmail("correo: ana@correo.example fin"));
        Assert.False(Login.ComprobarFormatoEmail("ana@correo"));
        Assert.False(Login.ComprobarFormatoEmail(""));
    }
}
