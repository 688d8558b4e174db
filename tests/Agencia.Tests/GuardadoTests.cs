/*
 * Tests when the game writes its save to PlayerPrefs and how it reads it back across runs. A run
 * ends with Motor.Salir or the quit button, and the base's Abrir starts a new one on the same data
 * folder. Preferences and the save therefore survive while the game state is rebuilt.
 * PlataGuardada decodes the stored JSON to read the saved money, and Opcion finds an options row's
 * toggle button by its label.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Guardar, continuar y las opciones, de una corrida a la siguiente.</summary>
public class GuardadoTests : Escena
{
    const string Clave = "agencia_de_vehiculos_guardado";

    /// <summary>
    /// Reads the money from the stored JSON, so assertions see what was written rather than the
    /// live value.
    /// </summary>
    static long PlataGuardada => JsonUtility.FromJson<Guardado>(PlayerPrefs.GetString(Clave)).plata;

    /// <summary>El botón de la fila de opciones con ese nombre.</summary>
    static Dibujado Opcion(string fila)
    {
        var lista = Motor.Dibujados.ToList();
        int i = lista.FindIndex(d => d.texto == fila);
        // The row's button is the first element of type button drawn at or after its label.
        return lista.Skip(i).First(d => d.tipo == "button");
    }

    [Fact]
    public void GuardaAlEmpezarCada20SegundosAlVolverAlMenuYAlCerrarNuncaEnElMenu()
    {
        // Twenty-five seconds in the menu write nothing, so the key is still absent.
        Motor.Esperar(25f);
        Assert.False(PlayerPrefs.HasKey(Clave));

        NuevaPartida();
        Assert.Equal(5000, PlataGuardada);
        J.plata = 1234;
        // Twenty seconds of play trigger the periodic save, which picks up the changed money.
        Motor.Esperar(20f);
        Assert.Equal(1234, PlataGuardada);

        J.plata = 2345;
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        Clic("MENÚ PRINCIPAL");
        Assert.Equal(2345, PlataGuardada);

        Clic("CONTINUAR");
        J.plata = 3456;
        // Quitting saves the latest value. Abrir then starts a new run that reads it, and the menu
        // summary shows the amount with a thousands separator.
        Motor.Salir();
        Abrir();
        Assert.Equal(3456, PlataGuardada);
        Assert.True(Hay("Garaje de barrio  ·  $3.456  ·  semana 1  ·  0 vendidos"));
    }

    [Fact]
    public void ContinuarDevuelveTodoComoEstaba()
    {
        NuevaPartida();
        J.plata = 9876;
        J.reputacion = 63f;
        J.totalVentas = 30_000;
        J.autosVendidos = 7;
        J.semana = 4;
        J.progresoLlamado = 0.5f;
        J.FijarNivelMejora("salon", 2);
        J.FijarNivelMejora("pulidora", 3);
        J.PonerAutoEn(new DatosAuto { modelo = 5, color = 2, estado = 0.8f, preparacion = 0.4f, tieneFalla = true, precioCompra = 7000 }, 4);
        Motor.Tecla(KeyCode.Escape);
        Motor.Cuadro();
        // Leaving through SALIR DEL JUEGO in the pause menu must save, since the next run
        // continues from that state.
        Clic("SALIR DEL JUEGO");

        Abrir();
        Clic("CONTINUAR");
        Assert.Equal(9876, J.plata);
        Assert.Equal(63f, J.reputacion);
        Assert.Equal(30_000, J.totalVentas);
        Assert.Equal(7, J.autosVendidos);
        Assert.Equal(4, J.semana);
        Assert.Equal(0.5f, J.progresoLlamado);
        Assert.Equal(2, J.Nivel("salon"));
        Assert.Equal(3, J.Nivel("pulidora"));
        Assert.Equal("Sedán Rural gris", J.autosEnLugar[0].datos.Descripcion);
        DatosAuto d = J.autosEnLugar[4].datos;
        Assert.True(d.modelo == 5 && d.color == 2 && d.tieneFalla && d.precioCompra == 7000 && d.preparacion == 0.4f);
        Assert.Contains(J.avisos, a => a.texto == "Bienvenido de vuelta a tu agencia.");
    }

    [Fact]
    public void NuevaPartidaConUnaGuardadaPreguntaAntes()
    {
        NuevaPartida();
        J.plata = 1;
        Motor.Salir();

        Abrir();
        Clic("NUEVA PARTIDA");
        Assert.True(Hay("¿Empezar una agencia nueva?") && J.enMenu);
        // While the confirmation is open the menu underneath ignores clicks, so CONTINUAR leaves
        // the game in the menu.
        Clic("CONTINUAR");   // debajo de la pregunta no responde
        Assert.True(J.enMenu);
        Clic("NO (Esc)");
        Assert.False(Hay("¿Empezar una agencia nueva?"));
        Clic("NUEVA PARTIDA");
        Clic("SÍ, EMPEZAR DE CERO");
        Assert.False(J.enMenu);
        // Starting over writes the new game's 5000 to the save right away.
        Assert.Equal(5000, PlataGuardada);
    }

    [Fact]
    public void LasOpcionesQuedanParaLaProximaYBorrarPregunta()
    {
        NuevaPartida();
        Motor.Salir();
        Abrir();
        Clic("OPCIONES");
        Assert.Equal("NO", Opcion("Pantalla completa").texto);
        // The fullscreen toggle takes effect on Screen.fullScreen immediately, and both toggles
        // are kept for the next run.
        Clic(Opcion("Pantalla completa"));
        Clic(Opcion("Mostrar ayudas en el juego"));
        Assert.True(Screen.fullScreen);
        Clic(Opcion("Partida guardada"));
        Assert.True(Hay("¿Borrar la partida guardada?"));
        Clic("SÍ, BORRAR");
        // After deleting, the row reads NO HAY and CONTINUAR disappears, including in the next
        // run.
        Assert.Equal("NO HAY", Opcion("Partida guardada").texto);
        Assert.False(Hay("CONTINUAR"));

        Abrir();
        Assert.False(Hay("CONTINUAR"));
        Clic("OPCIONES");
        Assert.Equal("SÍ", Opcion("Pantalla completa").texto);
        Assert.Equal("NO", Opcion("Mostrar ayudas en el juego").texto);
        // Closes the options panel with its X before starting a game, where the disabled hints
        // must not show.
        Clic(Motor.Dibujados.Last(d => d.texto == "X"));
        NuevaPartida();
        Assert.False(HayAlgoCon("Clickeá un auto para pulirlo"));
    }

    [Fact]
    public void QuebrarBorraLaGuardadaYUnGuardadoRotoEmpiezaDeCero()
    {
        NuevaPartida();
        // Deep in debt with one week in the red already, the next weekly charge bankrupts the
        // agency. Bankruptcy removes the save from the preferences and, after quitting, from the
        // file on disk.
        J.plata = -10_000;
        J.semanasEnRojo = 1;
        Motor.Esperar(90.5f);
        Assert.True(J.enQuiebra);
        Assert.False(PlayerPrefs.HasKey(Clave));
        Motor.Salir();
        Assert.DoesNotContain(Clave, File.ReadAllText(Path.Combine(carpeta, "PlayerPrefs.json")));

        // A broken JSON string under the key counts as no save: CONTINUAR is not shown, and a new
        // game writes a valid save.
        PlayerPrefs.SetString(Clave, "{esto no es json");
        PlayerPrefs.Save();
        Abrir();
        Assert.False(Hay("CONTINUAR"));
        NuevaPartida();
        Assert.Equal(5000, J.plata);
        Assert.Equal(5000, PlataGuardada);
    }
}
