// Stand-in del reproductor de Unity (no es Unity): hace lo que harían la escena y el reproductor del
// editor. Crea la cámara principal y el objeto "Juego", corre cuadros y lee órdenes tipeadas, una
// por línea: clic X Y, tecla NOMBRE, ejes H V, rueda D, esperar S, pantalla, salir.
using System;
using System.Globalization;
using UnityEngine;

public static class Reproductor
{
    public static int Main(string[] args)
    {
        Motor.Reiniciar();
        Motor.TamanoPantalla(Numero(args, "-screen-width", 1280), Numero(args, "-screen-height", 720));
        ArmarEscena();

        // Las grabaciones corren solas hasta que el juego se cierra.
        if (Array.Exists(args, a => a == "-trailer" || a == "-arte"))
        {
            while (!Motor.Terminado) Motor.Cuadro();
            return 0;
        }

        Motor.Cuadro();
        string linea;
        while (!Motor.Terminado && (linea = Console.ReadLine()) != null)
            Ejecutar(linea.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        Motor.Salir();
        return 0;
    }

    /// <summary>La escena del juego, como la arma el editor: la cámara principal y el objeto Juego.</summary>
    public static void ArmarEscena()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Juego").AddComponent<Juego>();
    }

    static void Ejecutar(string[] orden)
    {
        if (orden.Length == 0) return;
        float Valor(int i) => float.Parse(orden[i], CultureInfo.InvariantCulture);
        try
        {
            switch (orden[0])
            {
                case "clic": Motor.Clic(Valor(1), Valor(2)); break;
                case "tecla": Motor.Tecla(Enum.Parse<KeyCode>(orden[1], true)); break;
                case "ejes": Motor.Ejes(Valor(1), Valor(2)); break;
                case "rueda": Motor.Rueda((int)Valor(1)); break;
                case "esperar": Motor.Esperar(Valor(1)); break;
                case "pantalla": MostrarPantalla(); break;
                case "salir": Motor.Salir(); break;
                default: Console.Error.WriteLine("Orden desconocida: " + orden[0]); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.Error.WriteLine("No entendí la orden: " + string.Join(" ", orden));
        }
    }

    /// <summary>
    /// Cada Label, Button y Box del último cuadro, cada objeto con colisionador y cada objeto suelto
    /// con un sprite (el dueño, los clientes, los autos), con su rectángulo;
    /// y cada fuente de audio, que no suena: su clip, si está sonando y los efectos que disparó.
    /// </summary>
    static void MostrarPantalla()
    {
        foreach (Dibujado d in Motor.Dibujados)
            Console.WriteLine(d.tipo + " \"" + d.texto.Replace("\n", "\\n") + "\" " + Medidas(d.rect));
        foreach ((string nombre, Rect rect) in Motor.Objetos())
            Console.WriteLine("objeto \"" + nombre + "\" " + Medidas(rect));
        foreach (AudioSource a in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            Console.WriteLine("audio \"" + a.clip?.name + "\" sonando=" + a.Sonando + " pausada=" + a.Pausada + " bucle=" + a.loop +
                              " disparos=" + string.Join(",", a.Disparos));
        Console.WriteLine("--");
    }

    static string Medidas(Rect r) => string.Format(CultureInfo.InvariantCulture, "x={0:0} y={1:0} w={2:0} h={3:0}", r.x, r.y, r.width, r.height);

    static int Numero(string[] args, string nombre, int otro)
    {
        int i = Array.IndexOf(args, nombre);
        return i >= 0 && i + 1 < args.Length && int.TryParse(args[i + 1], out int n) ? n : otro;
    }
}
