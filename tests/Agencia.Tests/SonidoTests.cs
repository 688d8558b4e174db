/*
 * Checks that the music loops and the effects fire, and that switching either off in OPCIONES
 * still holds after Abrir reopens the game. Fuente tells the two sources apart by whether they
 * have a clip, and Interruptor clicks the first button drawn after a row's label.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>La música y los efectos, y sus interruptores en OPCIONES.</summary>
public class SonidoTests : Escena
{
    /// <summary>
    /// Single throws unless exactly one source matches, so there must be one music source and one
    /// effects source.
    /// </summary>
    static AudioSource Fuente(bool musica) =>
        Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Single(f => (f.clip != null) == musica);

    static void Interruptor(string fila)
    {
        var lista = Motor.Dibujados.ToList();
        // Skips to the row label, then takes the first button at or after it, which is that row's
        // toggle.
        Clic(lista.Skip(lista.FindIndex(d => d.texto == fila)).First(d => d.tipo == "button"));
    }

    [Fact]
    public void LaMusicaSuenaEnBucleYSeApagaHastaLaProxima()
    {
        AudioSource musica = Fuente(true);
        Assert.True(musica.Sonando && musica.loop);
        Assert.Equal("musica", musica.clip.name);

        Clic("OPCIONES");
        Interruptor("Música");
        Assert.True(musica.Pausada && !musica.Sonando);

        // After reopening, the music source is looked up again; it stays silent because the off
        // setting persisted.
        Abrir();
        Assert.False(Fuente(true).Sonando);
        Clic("OPCIONES");
        Interruptor("Música");
        Assert.True(Fuente(true).Sonando);
    }

    [Fact]
    public void LosEfectosSuenanYSeApaganHastaLaProxima()
    {
        AudioSource efectos = Fuente(false);
        Clic("OPCIONES");
        Assert.Equal("click", efectos.Disparos.Last());

        Interruptor("Efectos de sonido");
        int disparos = efectos.Disparos.Count;
        Clic("OPCIONES");
        // With effects off, the same click adds no new shot.
        Assert.Equal(disparos, efectos.Disparos.Count);

        Abrir();
        efectos = Fuente(false);
        Clic("OPCIONES");
        // The new effects source records nothing, because effects are still off after reopening.
        Assert.Empty(efectos.Disparos);
        Interruptor("Efectos de sonido");
        Clic("X");
        NuevaPartida();
        Auto auto = J.autosEnLugar[0];
        Cliente c = Esperando(auto, auto.transform.position + new Vector3(0f, -1.45f, 0f));
        J.jugador.transform.position = c.transform.position + Vector3.up;
        Clic(c.transform.position);
        Motor.Tecla(KeyCode.Space);
        Assert.Equal(1, J.autosVendidos);
        // With effects back on, completing a sale plays "venta" last.
        Assert.Equal("venta", efectos.Disparos.Last());
    }
}
