using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Caminar, pulir y el teléfono: lo que hace el dueño con las manos.</summary>
public class SalonTests : Escena
{
    public SalonTests()
    {
        UnityEngine.Random.InitState(5);
        NuevaPartida();
    }

    /// <summary>
    /// Read again on every access, so it always gives the current position.
    /// </summary>
    Vector3 Dueno => J.jugador.transform.position;

    [Fact]
    public void LasFlechasLoMuevenYLosAutosYLasParedesLoFrenan()
    {
        float x = Dueno.x;
        Motor.Ejes(1, 0);
        Motor.Esperar(0.5f);
        // More than 1.5 units in 0.5 s means a speed above 3 units per second.
        Assert.True(Dueno.x > x + 1.5f);

        // Debajo del primer auto, hacia arriba: la trompa lo frena.
        J.jugador.transform.position = new Vector3(-7.5f, 0.5f, 0f);
        Motor.Ejes(0, 1);
        Motor.Esperar(2f);
        // The stop lands between 2.3 and 2.55, just short of the car's front.
        Assert.InRange(Dueno.y, 2.3f, 2.55f);

        // Hacia la izquierda hasta la pared, y contra el escritorio (un mueble).
        Motor.Ejes(-1, 0);
        Motor.Esperar(4f);
        // The wall sits at x = −12 and the owner stops 0.32 past it, checked to 3 decimals.
        Assert.Equal(-12f + 0.32f, Dueno.x, 3);
        J.jugador.transform.position = new Vector3(-4f, -4.8f, 0f);
        Motor.Esperar(2f);
        // The input still pushes left, so stopping right of −6.95 (−8.2 + 1.25) shows the desk
        // blocks movement.
        Assert.True(Dueno.x > -8.2f + 1.25f);
        Motor.Ejes(0, 0);
    }

    [Fact]
    public void UnClicEnElPisoLoLlevaHastaAhi()
    {
        Clic(new Vector3(5f, -2f, 0f));
        Motor.Esperar(3f);
        // Click-to-walk stops within reach of the target, not exactly on it.
        Assert.True(Vector2.Distance(Dueno, new Vector2(5f, -2f)) <= J.jugador.alcance);
    }

    [Fact]
    public void PulirSubeLaPreparacionYElValorHastaImpecable()
    {
        Auto auto = J.autosEnLugar[0];
        int valor = auto.datos.ValorAparente;
        Clic(auto.transform.position);
        Motor.Esperar(2f);
        Assert.True(auto.datos.preparacion > 0f && auto.datos.ValorAparente > valor);
        // The floater shows the value gain, formatted by Catalogo.Plata.
        Assert.Contains(J.flotantes, f => f.texto == "+" + Catalogo.Plata(auto.datos.ValorAparente - valor));

        for (int i = 0; i < 60 && !auto.EstaImpecable; i++) Clic(auto.transform.position);
        Assert.True(auto.EstaImpecable);
        Assert.Contains(J.flotantes, f => f.texto == "¡IMPECABLE!");
    }

    [Fact]
    public void ManosDeOroAVecesTriplicaElClic()
    {
        // At level 8 the triple is still a chance, so the loop retries up to 10 clicks and samples
        // preparacion fresh before each one.
        J.FijarNivelMejora("manos", 8);
        Auto auto = J.autosEnLugar[0];
        J.jugador.transform.position = auto.transform.position + new Vector3(0f, -1.3f, 0f);
        float antes = auto.datos.preparacion;
        bool triple = false;
        for (int i = 0; i < 10 && !triple; i++)
        {
            antes = auto.datos.preparacion;
            Clic(auto.transform.position);
            Motor.Esperar(1f);
            triple = J.flotantes.Any(f => f.texto == "¡x3!");
        }
        Assert.True(triple);
        // Taken from just before the winning click: the gain is exactly three times the level-0
        // per-click amount, to 4 decimals.
        Assert.Equal(antes + 3 * Mejoras.PreparacionPorClick(0), auto.datos.preparacion, 4);
    }

    [Fact]
    public void LosLlamadosTraenUnaGangaAMitadDePrecio()
    {
        Vector3 telefono = J.salon.Telefono;
        // The owner first walks to a point above the desk so the phone is within reach.
        Clic(telefono + new Vector3(1f, 1.5f, 0f));   // por arriba del escritorio
        Motor.Esperar(3f);
        for (int i = 0; i < 40 && J.ganga == null; i++) Clic(telefono);
        Assert.True(J.progresoLlamado < 1f && J.ganga != null && J.ganga.esGanga);
        DatosAuto d = J.ganga.auto;
        float lista = d.Modelo.precioBase * Mathf.Lerp(0.45f, 1f, d.estado);
        // Example: precioBase 10000 with estado 0.5 gives lista 7250, so the bargain must fall
        // between about 2870 and 3669 (0.72 to 0.92 of the list price, times 0.55, ±1).
        Assert.InRange(J.ganga.precio, lista * 0.72f * 0.55f - 1, lista * 0.92f * 0.55f + 1);
        Assert.Contains(J.flotantes, f => f.texto == "¡GANGA!");
    }

    [Fact]
    public void ElPisoSeIluminaDondeCaenSusFocos()
    {
        Sprite izquierda = Sprites.Piso(8, 4, 2, new[] { new Vector2(60f, 64f) });
        Sprite derecha = Sprites.Piso(8, 4, 2, new[] { new Vector2(196f, 64f) });
        // Sums the red channel over the 20×20 block starting at (50,54), which surrounds the left
        // light at (60,64).
        float Luz(Sprite piso) => piso.texture.GetPixels(50, 54, 20, 20).Sum(c => c.r);
        Assert.True(Luz(izquierda) > Luz(derecha));
    }
}
