using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// El motor es estático: una prueba a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base de las pruebas: arma la escena como el reproductor, con su propia carpeta de datos, y al
/// terminar exige que ningún script haya tirado una excepción.
/// </summary>
public abstract class Escena : IDisposable
{
    /// <summary>
    /// Each test instance gets its own data folder, so saved prefs never carry over from one test
    /// to another.
    /// </summary>
    protected readonly string carpeta = Path.Combine(Path.GetTempPath(), "agencia-pruebas-" + Guid.NewGuid().ToString("N"));

    protected Escena() => Abrir();

    protected static Juego J => Juego.Instancia;

    /// <summary>Una corrida nueva del juego sobre la misma carpeta de datos: vuelve a leer las preferencias.</summary>
    protected void Abrir()
    {
        Motor.CarpetaDatos = carpeta;
        // The engine is static, so it is reset before the scene is built again.
        Motor.Reiniciar();
        Motor.TamanoPantalla(1280, 720);
        Reproductor.ArmarEscena();
        Motor.Cuadro();
    }

    /// <summary>Desde el menú, NUEVA PARTIDA (y la confirmación, si hay una guardada).</summary>
    protected void NuevaPartida()
    {
        Clic("NUEVA PARTIDA");
        if (Hay("SÍ, EMPEZAR DE CERO")) Clic("SÍ, EMPEZAR DE CERO");
        Motor.Cuadro();
    }

    /// <summary>
    /// Takes the last match because later draws sit on top, so a dialog's button wins over the same
    /// text underneath it.
    /// </summary>
    protected static Dibujado Buscar(string texto) => Motor.Dibujados.LastOrDefault(d => d.texto == texto);

    protected static bool Hay(string texto) => Buscar(texto) != null;

    protected static bool HayAlgoCon(string parte) => Motor.Dibujados.Any(d => d.texto.Contains(parte));

    /// <summary>Un cliente por ese auto, que entra desde donde se pida, ya esperando.</summary>
    protected static Cliente Esperando(Auto auto, Vector3 desde)
    {
        Cliente c = J.TraerClientePara(auto, desde);
        // The 900-frame cap lets a client who never arrives fail the assert instead of hanging the
        // test.
        for (int i = 0; i < 900 && !c.EstaEsperando; i++) Motor.Cuadro();
        Assert.True(c.EstaEsperando);
        return c;
    }

    /// <summary>Clic en el centro de lo que se dibujó con ese texto, y un cuadro más para verlo.</summary>
    protected static void Clic(string texto)
    {
        Dibujado d = Buscar(texto);
        Assert.True(d != null, "No está en pantalla: " + texto);
        Clic(d);
    }

    protected static void Clic(Dibujado d)
    {
        Motor.Clic(d.rect.center.x, d.rect.center.y);
        Motor.Cuadro();
    }

    /// <summary>Clic sobre un punto del mundo, a través de la cámara.</summary>
    protected static void Clic(Vector3 mundo)
    {
        Vector3 p = J.camara.WorldToScreenPoint(mundo);
        // WorldToScreenPoint counts y from the bottom, while clicks and drawn rects count it from
        // the top.
        Motor.Clic(p.x, Screen.height - p.y);
        Motor.Cuadro();
    }

    public void Dispose()
    {
        // Checked before the reset, because Reiniciar clears the recorded exceptions.
        Assert.Empty(Motor.Excepciones);
        Motor.Reiniciar();
        if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
    }
}
