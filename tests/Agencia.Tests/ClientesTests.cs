/*
 * Exercises the customer loop on a game seeded with a fixed random state, so arrivals and offers
 * repeat from run to run. Most tests use the base's Esperando helper to bring in a customer for
 * the first car and step frames until it waits. They then click the customer, press keys or
 * advance time, and check money, sales, reputation and notices. VenderConFalla sells a car with a
 * hidden fault and returns the price, which the refund tests use to compute the expected
 * deduction.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Los clientes: llegan, esperan, se regatean, compran o se van; y las fallas escondidas.</summary>
public class ClientesTests : Escena
{
    public ClientesTests()
    {
        // The seed is set before NuevaPartida, so anything the new game draws at random comes from
        // the same sequence on every run.
        UnityEngine.Random.InitState(11);
        NuevaPartida();
    }

    Auto Primero => J.autosEnLugar[0];

    /// <summary>Un cliente que entra por la puerta por el primer auto y ya espera.</summary>
    Cliente Esperando() => Esperando(Primero, J.salon.Puerta);

    [Fact]
    public void EntranPorLaPuertaEsperanYSeVanSiNadieLosAtiende()
    {
        Motor.Esperar(4.2f);
        Cliente c = Assert.Single(J.clientes);
        Assert.True(Vector2.Distance(c.transform.position, J.salon.Puerta) < 1f);
        // Allows up to 900 frames for the walk from the door to the car. If the customer never
        // arrives, the assertion below fails instead of the loop hanging.
        for (int i = 0; i < 900 && !c.EstaEsperando; i++) Motor.Cuadro();
        Assert.True(c.EstaEsperando && c.autoDeseado != null);
        Assert.True(Vector2.Distance(c.transform.position, c.autoDeseado.transform.position) < 2f);
        float espera = c.esperaRestante;
        Motor.Esperar(1f);
        Assert.True(c.esperaRestante < espera);

        // Waiting out the remaining patience plus half a second goes past the moment it runs out,
        // so by then the customer must already be leaving.
        Motor.Esperar(c.esperaRestante + 0.5f);
        Assert.True(c.SeEstaYendo);
        // Ten more seconds let the customer walk out and be destroyed. The comparison with null
        // uses Unity's overloaded equality, which is true for a destroyed object.
        Motor.Esperar(10f);
        Assert.True(c == null);
    }

    [Fact]
    public void RegatearSubeLaOfertaYVenderConElBotonCobra()
    {
        Cliente c = Esperando();
        int oferta = c.oferta, paciencia = c.paciencia;
        // A single click makes this customer the active one and haggles once, so the offer must
        // rise while patience drops.
        Clic(c.transform.position);
        Motor.Esperar(3f);
        Assert.Same(c, J.clienteActivo);
        Assert.True(c.oferta > oferta && c.paciencia < paciencia);

        // Price and margin are read before the sale. The notice is matched on the absolute margin,
        // so a sale below the purchase price still matches.
        int precio = c.oferta, ganancia = precio - Primero.datos.precioCompra;
        Clic("VENDER (Espacio)");
        Assert.Equal(5000 + precio, J.plata);
        Assert.Equal(precio, J.totalVentas);
        Assert.Equal(1, J.autosVendidos);
        Assert.Equal(51f, J.reputacion);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("Le vendiste el Sedán Rural gris") && a.texto.Contains(Catalogo.Plata(System.Math.Abs(ganancia))));
        Assert.True(c.SeEstaYendo && J.clienteActivo == null);
    }

    [Fact]
    public void EspacioVendeYQDejaIr()
    {
        Cliente c = Esperando();
        J.jugador.transform.position = c.transform.position + Vector3.up;
        Clic(c.transform.position);
        // Q releases the active customer: it leaves with no sale recorded and a notice naming it.
        Motor.Tecla(KeyCode.Q);
        Assert.True(c.SeEstaYendo && J.autosVendidos == 0);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("Dejaste ir a " + c.nombre));

        // Eight seconds clear out the released customer before a second one is brought in for the
        // Space-key sale.
        Motor.Esperar(8f);
        Cliente otro = Esperando();
        Clic(otro.transform.position);
        Motor.Tecla(KeyCode.Space);
        Assert.Equal(1, J.autosVendidos);
        Assert.Equal(5000 + otro.oferta, J.plata);
    }

    [Fact]
    public void DejarloIrConElBotonNoVende()
    {
        Cliente c = Esperando();
        J.jugador.transform.position = c.transform.position + Vector3.up;
        Clic(c.transform.position);
        Clic("DEJARLO IR (Q)");
        Assert.True(c.SeEstaYendo && J.autosVendidos == 0 && J.plata == 5000);
    }

    [Fact]
    public void EnElTechoNoDaMasYSinPacienciaSeVaEnojado()
    {
        Cliente c = Esperando();
        J.jugador.transform.position = c.transform.position + Vector3.up;
        // Setting the offer to the maximum budget puts the customer at its ceiling. The next click
        // then cannot raise the offer and costs two patience instead.
        c.oferta = c.presupuestoMaximo;
        int paciencia = c.paciencia;
        Clic(c.transform.position);
        Assert.Equal(c.presupuestoMaximo, c.oferta);
        Assert.Equal(paciencia - 2, c.paciencia);
        Assert.Contains(J.flotantes, f => f.texto == "¡No da más!");

        // The cap of 20 clicks keeps the loop finite if patience never runs out; in that case the
        // assertion below fails.
        for (int i = 0; i < 20 && !c.SeFueEnojado; i++) Clic(c.transform.position);
        Assert.True(c.SeFueEnojado && c.SeEstaYendo);
        Assert.Equal(48f, J.reputacion);
        Assert.Contains(J.avisos, a => a.texto == c.nombre + " se cansó de que le insistas y se fue.");
    }

    /// <summary>Le vende al cliente que espera el primer auto, con una falla escondida; devuelve el precio.</summary>
    int VenderConFalla()
    {
        // The fault is set on the car data before the customer is brought in, so the sale that
        // follows is of a faulty car.
        Primero.datos.tieneFalla = true;
        Cliente c = Esperando();
        J.jugador.transform.position = c.transform.position + Vector3.up;
        Clic(c.transform.position);
        int precio = c.oferta;
        Motor.Tecla(KeyCode.Space);
        return precio;
    }

    [Fact]
    public void UnaFallaEscondidaVuelveALos7Segundos()
    {
        int precio = VenderConFalla();
        long despues = J.plata;
        float reputacion = J.reputacion;

        Motor.Esperar(6.5f);
        Assert.Equal(despues, J.plata);
        Motor.Esperar(1f);
        // Nothing happens by 6.5 seconds, and one more second crosses the 7-second mark. At that
        // point 40% of the sale price is taken back, for example 2.000 on a 5.000 sale, and
        // reputation falls by 6.
        Assert.Equal(despues - Mathf.RoundToInt(precio * 0.4f), J.plata);
        Assert.Equal(reputacion - 6f, J.reputacion);
        Assert.Contains(J.avisos, a => a.texto.Contains("volvió furioso"));
    }

    [Fact]
    public void SiSeVuelveAlMenuAntesDeQueVuelvaLaDevolucionQuedaGuardada()
    {
        int precio = VenderConFalla();
        long despues = J.plata;
        // Escape opens the pause menu, which is drawn on the next frame before MENÚ PRINCIPAL can
        // be clicked.
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Clic("MENÚ PRINCIPAL");
        Clic("CONTINUAR");
        // The refund still pending when the player left the game is already applied once CONTINUAR
        // resumes it. The expected 45 matches the 51 that other tests expect after one sale, minus
        // the 6 a refund takes.
        Assert.Equal(despues - Mathf.RoundToInt(precio * 0.4f), J.plata);
        Assert.Equal(45f, J.reputacion);
    }
}
