/*
 * Drives the main menu through NUEVA PARTIDA and checks the new agency's starting money, week and
 * single car, both in the game state and on the drawn HUD.
 */
using UnityEngine;
using Xunit;

public class ArranqueTests : Escena
{
    [Fact]
    public void ElMenuAbreUnaAgenciaNueva()
    {
        foreach (string opcion in new[] { "NUEVA PARTIDA", "CÓMO SE JUEGA", "OPCIONES", "SALIR" })
            Assert.True(Hay(opcion), opcion);

        Clic("NUEVA PARTIDA");
        Motor.Esperar(1f);

        Assert.False(J.enMenu);
        Assert.Equal(5000, J.plata);
        Assert.Equal(1, J.semana);
        Auto auto = Assert.Single(J.autosEnLugar, a => a != null);
        Assert.Equal("Sedán Rural gris", auto.datos.Descripcion);
        Assert.True(Hay("$5.000") && Hay("Semana 1") && Hay("Autos: 1 / 3"));
    }
}
