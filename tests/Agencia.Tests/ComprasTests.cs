using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>La subasta y las mejoras: todo lo que se compra.</summary>
public class ComprasTests : Escena
{
    public ComprasTests()
    {
        UnityEngine.Random.InitState(3);
        NuevaPartida();
    }

    /// <summary>
    /// Keeps every drawn element with exactly this text, in draw order, so several identical
    /// COMPRAR buttons can be told apart by index.
    /// </summary>
    static List<Dibujado> Todos(string texto) => Motor.Dibujados.Where(d => d.texto == texto).ToList();

    [Fact]
    public void LaSubastaOfreceTresYComprarPoneElAutoEnElPrimerLugarLibre()
    {
        Clic("SUBASTA (B)");
        Assert.Equal(3, Todos("COMPRAR").Count);
        Assert.Equal(3, Todos("¿falla? no sabés").Count);

        OfertaSubasta oferta = J.subasta.OrderBy(o => o.precio).First();
        // The COMPRAR buttons are taken to be drawn in the same order as J.subasta, so the
        // cheapest offer's index in that list picks its button.
        Clic(Todos("COMPRAR")[J.subasta.IndexOf(oferta)]);
        Assert.Equal(5000 - oferta.precio, J.plata);
        // Slot 0 holds the starting car, so the first free slot is 1.
        Assert.Same(oferta.auto, J.autosEnLugar[1].datos);
        Assert.Equal(2, Todos("COMPRAR").Count);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("Compraste un " + oferta.auto.Descripcion));
    }

    [Fact]
    public void SinPlataOSinLugarNoSeCompraYRenovarCuesta50()
    {
        Motor.Tecla(KeyCode.B);
        J.plata = 10;
        // With only 10 in cash the purchase is refused and the offer stays in the list.
        Clic(Todos("COMPRAR")[0]);
        Assert.True(Hay("No te alcanza la plata."));
        Assert.Equal(3, J.subasta.Count);
        Clic("RENOVAR YA ($50)");
        Assert.True(Hay("No te alcanza para renovar."));

        J.plata = 1_000_000;
        // The first two purchases fill slots 1 and 2, leaving the salon at 3 of 3. The third
        // purchase is then refused and one offer remains.
        Clic(Todos("COMPRAR")[0]);
        Clic(Todos("COMPRAR")[0]);
        Clic(Todos("COMPRAR")[0]);
        Assert.True(Hay("No tenés lugar en el salón. Vendé un auto o ampliá."));
        Assert.Single(J.subasta);

        OfertaSubasta queda = J.subasta[0];
        Clic("RENOVAR YA ($50)");
        Assert.Equal(3, J.subasta.Count);
        Assert.DoesNotContain(queda, J.subasta);
        // Expected money: the million minus the purchase prices of the two cars bought into slots
        // 1 and 2, minus the 50 renewal fee.
        Assert.Equal(1_000_000 - J.autosEnLugar.Skip(1).Take(2).Sum(a => a.datos.precioCompra) - 50, J.plata);
    }

    [Fact]
    public void SeRenuevaSolaALos45SegundosYElMecanicoVeLasFallas()
    {
        List<OfertaSubasta> antes = J.subasta.ToList();
        // Nothing changes at 44 seconds. By 45.5 every offer has been replaced, which the empty
        // intersection checks.
        Motor.Esperar(44f);
        Assert.Equal(antes, J.subasta);
        Motor.Esperar(1.5f);
        Assert.Empty(antes.Intersect(J.subasta));

        // With mechanic level 1 the panel labels faults. The fault flags are then forced so only
        // the first offer has one, and a frame is drawn before the labels are counted.
        J.FijarNivelMejora("mecanico", 1);
        Motor.Tecla(KeyCode.B);
        Motor.Cuadro();
        foreach (OfertaSubasta o in J.subasta) o.auto.tieneFalla = o == J.subasta[0];
        Motor.Cuadro();
        Assert.Single(Todos("¡OJO! TIENE UNA FALLA"));
        Assert.Equal(2, Todos("sin fallas").Count);
    }

    [Fact]
    public void CadaNivelCuestaMasYAvisaSiNoAlcanzaOEstaAlMaximo()
    {
        Clic("MEJORAS (M)");
        // The first polisher level costs 400; after buying it, the panel shows 620 for the next
        // level.
        Clic("$400");
        Assert.Equal(1, J.Nivel("pulidora"));
        Assert.Equal(4600, J.plata);
        Assert.True(Hay("$620"));

        J.plata = 100;
        Clic("$620");
        Assert.True(Hay("No te alcanza la plata."));
        Assert.Equal(1, J.Nivel("pulidora"));

        // Level 15 is expected to count as the maximum. The extra frame redraws the panel so an AL
        // MÁXIMO button exists.
        J.FijarNivelMejora("pulidora", 15);
        Motor.Cuadro();
        Clic(Todos("AL MÁXIMO")[0]);
        Assert.True(Hay("Ya está al máximo."));
    }

    [Fact]
    public void LaListaBajaConLaRuedaYAmpliarElSalonSumaLugarYAlquiler()
    {
        Motor.Tecla(KeyCode.M);
        // The salon upgrade priced 2.500 is not drawn at first. It only appears after the list is
        // scrolled down with the wheel and a frame is drawn.
        Assert.False(Hay("$2.500"));
        Clic("EL CLICK");
        Motor.Rueda(10);
        Motor.Cuadro();
        Clic("$2.500");
        // Buying that upgrade raises the places from 3 to 4 and the rent to 450, and the HUD
        // counter follows.
        Assert.Equal(4, J.Lugares);
        Assert.Equal(450, J.Alquiler);
        Assert.True(Hay("Autos: 1 / 4"));
    }

    [Fact]
    public void ElLavadorPuleSoloElAutoMenosPreparado()
    {
        // A second car with 0.5 preparation goes into slot 1. After 5 seconds the first car is
        // expected to hold exactly five times the per-second rate, within two decimals, while the
        // second car is untouched. That implies the starting car began at zero preparation.
        J.PonerAutoEn(new DatosAuto { modelo = 0, color = 1, estado = 0.5f, preparacion = 0.5f }, 1);
        J.FijarNivelMejora("lavador", 1);
        Motor.Esperar(5f);
        Assert.Equal(5f * Mejoras.LavadorPorSegundo(1), J.autosEnLugar[0].datos.preparacion, 2);
        Assert.Equal(0.5f, J.autosEnLugar[1].datos.preparacion);
    }

    [Fact]
    public void ElVendedorTomaAlQueEspera5SegundosYVendeConSuParte()
    {
        J.FijarNivelMejora("vendedor", 1);
        Cliente c = Esperando(J.autosEnLugar[0], J.salon.Puerta);
        // The salesman's 5-second threshold is checked from both sides: the customer is not taken
        // at 4.8 seconds but is taken by 5.2.
        Motor.Esperar(4.8f);
        Assert.False(c.enManosDelVendedor);
        Motor.Esperar(0.4f);
        Assert.True(c.enManosDelVendedor && Hay("con vendedor"));

        // The sale price is the customer's maximum budget times the level-1 closing fraction,
        // rounded. Money is checked after the level-1 selling time plus a 0.2 margin.
        int precio = Mathf.RoundToInt(c.presupuestoMaximo * Mejoras.VendedorCierraAl(1));
        Motor.Esperar(Mejoras.VendedorTarda(1) + 0.2f);
        Assert.Equal(5000 + precio, J.plata);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("Tu vendedor le vendió"));
    }

    [Fact]
    public void LosSueldosEntranEnElGastoDeLaSemana()
    {
        // Level-2 washer wages bring the weekly expense shown on the HUD to 460. After 90.5
        // seconds exactly that amount has been deducted once.
        J.FijarNivelMejora("lavador", 2);
        Motor.Cuadro();
        Assert.True(HayAlgoCon("Gasto semanal: $460"));
        Motor.Esperar(90.5f);
        Assert.Equal(5000 - 460, J.plata);
    }
}
