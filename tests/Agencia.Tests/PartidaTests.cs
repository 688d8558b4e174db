/*
 * Exercises the whole game loop through the shared scene helpers: weekly charges and bankruptcy,
 * business growth from accumulated sales, the legend ending, how Esc layers over panels and pause,
 * the retry confirmation, the menu that keeps the showroom running, and the help hints. xUnit
 * builds a new instance for each test, so the constructor re-seeds Unity's Random with 17 before
 * every test and random spawns repeat. Comprador stages a waiting client next to the owner, so a
 * click on the client followed by Space closes a sale at the chosen price.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>La partida entera: las semanas, el crecimiento, la pausa, empezar de nuevo y el menú.</summary>
public class PartidaTests : Escena
{
    /// <summary>
    /// Reseeding here means every test starts from the same random sequence, whatever ran before
    /// it.
    /// </summary>
    public PartidaTests() => UnityEngine.Random.InitState(17);

    /// <summary>Un cliente por el primer auto que ya ofrece el precio dado, con el dueño al lado.</summary>
    Cliente Comprador(int oferta)
    {
        Auto auto = J.autosEnLugar[0];
        // The client stands 1.45 units below the car, and the owner is put one unit above the
        // client so the next click is within reach.
        Cliente c = Esperando(auto, auto.transform.position + new Vector3(0f, -1.45f, 0f));
        J.jugador.transform.position = c.transform.position + Vector3.up;
        // The maximum budget is twice the offer, so the offer never exceeds what the client can
        // pay.
        c.presupuestoMaximo = oferta * 2;
        c.oferta = oferta;
        return c;
    }

    [Fact]
    public void CadaSemanaSePagaYDosEnRojoQuiebran()
    {
        NuevaPartida();
        J.plata = 100;
        // In 90.5 seconds one weekly charge lands: 100 − 300 = −200, and the week counter moves to
        // 2.
        Motor.Esperar(90.5f);
        Assert.Equal(-200, J.plata);
        Assert.Equal(2, J.semana);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("¡Estás en rojo!"));
        Assert.False(J.enQuiebra);

        // A second week spent in the red is what triggers bankruptcy; a single red week only
        // warns.
        Motor.Esperar(90f);
        Assert.True(J.enQuiebra && Hay("QUEBRASTE"));
        Clic("REINTENTAR");
        Assert.False(J.enQuiebra);
        // Retrying restores the starting 5000 and resets to week 1.
        Assert.Equal(5000, J.plata);
        Assert.Equal(1, J.semana);
    }

    [Fact]
    public void CrecerRenombraLaAgenciaYRenuevaLaSubasta()
    {
        NuevaPartida();
        // The 1000 sale raises the total from 24,500 to 25,500, and the test expects that to reach
        // level 1.
        J.totalVentas = 24_500;
        var antes = J.subasta.ToList();
        Clic(Comprador(1000).transform.position);
        Motor.Tecla(KeyCode.Space);
        Assert.Equal(1, J.NivelAgencia);
        Assert.True(Hay("Agencia"));
        Assert.Contains(J.avisos, a => a.texto.StartsWith("¡Tu negocio creció! Ahora sos: Agencia."));
        // An empty intersection means every offer in the auction was replaced, not just some.
        Assert.Empty(antes.Intersect(J.subasta));
        Assert.Contains(J.subasta, o => o.auto.Modelo.nivelAgencia == 1);
    }

    [Fact]
    public void LaLeyendaMuestraElFinalYSeSigueJugando()
    {
        NuevaPartida();
        // The sale takes the total from 2,999,500 to 3,000,500, which is expected to trigger the
        // legend celebration.
        J.totalVentas = 2_999_500;
        Clic(Comprador(1000).transform.position);
        Motor.Tecla(KeyCode.Space);
        Assert.True(J.festejoLeyenda && Hay("¡SOS LA LEYENDA DEL RUBRO!"));
        Clic("SEGUIR JUGANDO");
        Assert.False(J.festejoLeyenda);
        Assert.Contains(J.avisos, a => a.texto.StartsWith("La agencia es tuya"));

        // Ya celebrada, otra venta no la repite; forzada, Esc también sigue.
        J.festejoLeyenda = true;
        // With the flag forced on, Esc only dismisses the celebration and does not open the pause.
        Motor.Tecla(KeyCode.Escape);
        Assert.False(J.festejoLeyenda || Hay("PAUSA"));
    }

    [Fact]
    public void EscCierraElPanelDespuesPausaYLaPausaOfreceSeguirMenuYSalir()
    {
        NuevaPartida();
        Motor.Tecla(KeyCode.B);
        Assert.True(Hay("RENOVAR YA ($50)"));
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Assert.False(Hay("RENOVAR YA ($50)"));
        Assert.Equal(1f, Time.timeScale);

        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        // Capture the week timer so the test can prove it stays frozen while paused.
        float semana = J.tiempoSemana;
        Motor.Esperar(2f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(semana, J.tiempoSemana);
        // These clicks land on controls behind the pause overlay and must have no effect.
        Clic("SUBASTA (B)");   // lo de abajo de la pausa no responde
        Clic("REINTENTAR (R)");
        Assert.False(Hay("RENOVAR YA ($50)") || Hay("¿Reintentar?"));
        Clic("SEGUIR JUGANDO");
        Assert.Equal(1f, Time.timeScale);

        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Clic("MENÚ PRINCIPAL");
        Assert.True(J.enMenu && Hay("CONTINUAR"));

        Clic("CONTINUAR");
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Clic("SALIR DEL JUEGO");
        Assert.True(Motor.Terminado);
    }

    [Fact]
    public void ReintentarPreguntaAntesYNoCierraLaPregunta()
    {
        NuevaPartida();
        J.plata = 777;
        // R does not reset straight away; it opens a confirmation first.
        Motor.Tecla(KeyCode.R);
        Motor.Cuadro();
        Assert.True(Hay("¿Reintentar?"));
        Clic("NO (Esc)");
        Assert.False(Hay("¿Reintentar?"));

        Clic("REINTENTAR (R)");
        Assert.True(Hay("¿Reintentar?"));
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Assert.False(Hay("¿Reintentar?"));
        // Both ways of declining leave the money untouched at 777.
        Assert.Equal(777, J.plata);

        Motor.Tecla(KeyCode.R);
        Motor.Cuadro();
        Clic("SÍ, DE NUEVO");
        Assert.Equal(5000, J.plata);
        Assert.False(Hay("¿Reintentar?"));
    }

    [Fact]
    public void DetrasDelMenuElSalonViveYCompranAutos()
    {
        // There is no NuevaPartida here, so this runs in the menu state with all 8 slots filled.
        Assert.Equal(8, J.autosEnLugar.Count(a => a != null));
        int vendidos = 0;
        Auto[] antes = J.autosEnLugar.ToArray();
        // Up to 2400 frames, stopping at the first "+$" floater, which marks a sale.
        for (int i = 0; i < 60 * 40 && vendidos == 0; i++)
        {
            Motor.Cuadro();
            vendidos = J.flotantes.Count(f => f.texto.StartsWith("+$"));
        }
        Assert.True(vendidos > 0);
        // lugar is the first slot whose snapshot entry now compares equal to null; 2.5 seconds
        // later that slot must hold a car again.
        int lugar = System.Array.FindIndex(antes, a => a == null);
        Assert.True(lugar >= 0);
        Motor.Esperar(2.5f);
        Assert.NotNull(J.autosEnLugar[lugar]);
        Assert.True(J.enMenu && J.clientes.Count > 0);
    }

    [Fact]
    public void ComoSeJuegaAbreSuPaginaYLaPistaSigueAlJuego()
    {
        Clic("CÓMO SE JUEGA");
        Assert.True(HayAlgoCon("Arrancás con un garaje de barrio"));
        // The last "X" drawn belongs to the help page just opened, so it closes that page.
        Clic(Motor.Dibujados.Last(d => d.texto == "X"));
        Assert.False(HayAlgoCon("Arrancás con un garaje de barrio"));

        NuevaPartida();
        Assert.True(HayAlgoCon("Clickeá un auto para pulirlo"));
        // After 12 seconds a client is waiting, and the hint moves on to point at them.
        Motor.Esperar(12f);
        Assert.True(HayAlgoCon("Hay un cliente esperando"));
    }
}
