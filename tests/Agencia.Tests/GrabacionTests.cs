/*
 * Runs the built player as a separate dotnet process in its recording modes and inspects the files
 * it leaves behind. Correr gives each run its own data and output folders and waits for the game
 * to quit on its own. It then requires empty stderr, exit code 0, and no saved game in any
 * PlayerPrefs.json. The trailer test checks the frame count, frame size, screenshot list and logo
 * event. The art test checks the image count, sizes encoded in file names, and gold pixels on the
 * capsules.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StbImageSharp;
using Xunit;

/// <summary>Los modos de grabación, corridos como los corre el reproductor: -trailer y -arte.</summary>
public class GrabacionTests : IDisposable
{
    readonly string carpeta = Path.Combine(Path.GetTempPath(), "agencia-grabacion-" + Guid.NewGuid().ToString("N"));

    string Salida => Path.Combine(carpeta, "salida");

    /// <summary>Corre el reproductor con su propia carpeta de datos hasta que el juego se cierra solo.</summary>
    void Correr(params string[] argumentos)
    {
        var inicio = new ProcessStartInfo("dotnet") { RedirectStandardError = true, RedirectStandardOutput = true };
        inicio.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Reproductor.dll"));
        foreach (string a in argumentos.Concat(new[] { "-salida", Salida })) inicio.ArgumentList.Add(a);
        // XDG_DATA_HOME points the player's data directory into the temporary folder, so the run's
        // preferences stay there and Dispose removes them.
        inicio.Environment["XDG_DATA_HOME"] = Path.Combine(carpeta, "datos");
        using Process proceso = Process.Start(inicio);
        // Stderr is read asynchronously while stdout is read to the end, so neither redirected
        // pipe can fill up and block the child process.
        var errores = proceso.StandardError.ReadToEndAsync();
        proceso.StandardOutput.ReadToEnd();
        // Allows up to ten minutes for the run to finish.
        Assert.True(proceso.WaitForExit(600_000), "el juego no se cerró solo");
        Assert.Equal("", errores.Result);
        Assert.Equal(0, proceso.ExitCode);
        // Recording must not leave a saved game in any preferences file under the folder.
        Assert.DoesNotContain(Directory.GetFiles(carpeta, "PlayerPrefs.json", SearchOption.AllDirectories),
            f => File.ReadAllText(f).Contains("agencia_de_vehiculos_guardado"));
    }

    static ImageResult Leer(string ruta) => ImageResult.FromMemory(File.ReadAllBytes(ruta), ColorComponents.RedGreenBlueAlpha);

    [Fact]
    public void ElTrailerEscribeSusCuadrosCapturasYArchivos()
    {
        Correr("-trailer", "-screen-width", "320", "-screen-height", "180");
        string[] cuadros = Directory.GetFiles(Path.Combine(Salida, "cuadros"));
        // info.txt must report the same frame count as the number of files in the cuadros folder.
        Assert.Contains("cuadros " + cuadros.Length, File.ReadAllLines(Path.Combine(Salida, "info.txt")));
        Assert.True(cuadros.Length > 1500);
        // Frames are numbered from zero with five digits, so the last one uses the count minus
        // one; for example, 1601 frames end at cuadro_01600.
        ImageResult ultimo = Leer(Path.Combine(Salida, "cuadros", "cuadro_" + (cuadros.Length - 1).ToString("00000") + ".png"));
        Assert.Equal((320, 180), (ultimo.Width, ultimo.Height));

        string[] capturas = { "01_pantalla_inicio", "02_pulir", "03_regateo", "04_subasta", "05_mejoras", "06_imperio" };
        Assert.Equal(capturas, File.ReadAllLines(Path.Combine(Salida, "capturas.txt")));
        Assert.All(capturas, c => Assert.True(File.Exists(Path.Combine(Salida, "capturas", c + ".png"))));
        Assert.Contains(File.ReadAllLines(Path.Combine(Salida, "eventos.txt")), e => e.EndsWith(" logo"));
    }

    [Fact]
    public void ElArteDeLaTiendaSaleEnSuTamanoYConElLogo()
    {
        Correr("-arte");
        string tienda = Path.Combine(Salida, "tienda");
        Assert.True(File.Exists(Path.Combine(tienda, "listo.txt")));
        string[] imagenes = Directory.GetFiles(tienda, "*.png", SearchOption.AllDirectories);
        Assert.Equal(24, imagenes.Length);
        // Only names containing an x carry a size. The part after the last underscore is split on
        // x into width and height, so a name ending in _600x900 must be 600 by 900.
        foreach (string ruta in imagenes.Where(r => Path.GetFileNameWithoutExtension(r).Contains('x')))
        {
            string[] medida = Path.GetFileNameWithoutExtension(ruta).Split('_').Last().Split('x');
            ImageResult imagen = Leer(ruta);
            Assert.Equal((int.Parse(medida[0]), int.Parse(medida[1])), (imagen.Width, imagen.Height));
        }

        // El dorado del logo sobre el fondo oscurecido de la cápsula.
        foreach (string capsula in Directory.GetFiles(tienda, "*capsule*.png"))
        {
            byte[] p = Leer(capsula).Data;
            // The data is RGBA, four bytes per pixel. A pixel counts as gold when red is above
            // 200, green above 120 and blue below 110, and each capsule needs more than 500 such
            // pixels.
            int dorados = Enumerable.Range(0, p.Length / 4).Count(i => p[i * 4] > 200 && p[i * 4 + 1] > 120 && p[i * 4 + 2] < 110);
            Assert.True(dorados > 500, capsula);
        }
    }

    public void Dispose()
    {
        if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
    }
}
