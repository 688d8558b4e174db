using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// La letra pixelada del juego: mayúsculas de 7 píxeles de alto bajo dos filas para los acentos
/// (9 filas en total), con degradé, contorno y sombra. Cada píxel de la letra sale escala x escala.
/// </summary>
public static class FuentePixel
{
    const int Filas = 9;
    const int FilasAcento = 2;

    /// <summary>Colores y grosores con que se dibuja un texto. Contorno y sombra van en píxeles de salida.</summary>
    public class Estilo
    {
        public Color arriba;          // color de la letra en su fila de arriba...
        public Color abajo;           // ...y en la de abajo
        public Color contorno;
        public int grosorContorno;
        public Color sombra;
        public int sombraX, sombraY;  // corrimiento de la sombra, hacia la derecha y hacia abajo

        /// <summary>Los títulos dorados: el contorno y la sombra crecen con el tamaño.</summary>
        public static Estilo Dorado(int tamano) =>
            Titulo(tamano, new Color(1f, 0.93f, 0.55f), new Color(0.93f, 0.58f, 0.16f), new Color(0.24f, 0.11f, 0.04f));

        /// <summary>Los títulos blancos, con el mismo contorno y sombra que los dorados.</summary>
        public static Estilo Blanco(int tamano) =>
            Titulo(tamano, Color.white, new Color(0.8f, 0.83f, 0.9f), new Color(0.1f, 0.08f, 0.16f));

        static Estilo Titulo(int tamano, Color arriba, Color abajo, Color contorno) => new Estilo
        {
            arriba = arriba,
            abajo = abajo,
            contorno = contorno,
            grosorContorno = Mathf.Max(1, tamano / 3),
            sombra = new Color(0f, 0f, 0f, 0.55f),
            sombraX = Mathf.Max(1, tamano / 2),
            sombraY = Mathf.Max(1, tamano / 2),
        };
    }

    // Las letras, fila por fila: # es tinta. Siete filas son las mayúsculas; con nueve, el dibujo
    // ocupa también las filas de los acentos.
    static readonly Dictionary<char, string[]> Letras = new Dictionary<char, string[]>
    {
        ['A'] = new[] { ".###.", "#...#", "#...#", "#####", "#...#", "#...#", "#...#" },
        ['B'] = new[] { "####.", "#...#", "#...#", "####.", "#...#", "#...#", "####." },
        ['C'] = new[] { ".###.", "#...#", "#....", "#....", "#....", "#...#", ".###." },
        ['D'] = new[] { "####.", "#...#", "#...#", "#...#", "#...#", "#...#", "####." },
        ['E'] = new[] { "#####", "#....", "#....", "####.", "#....", "#....", "#####" },
        ['F'] = new[] { "#####", "#....", "#....", "####.", "#....", "#....", "#...." },
        ['G'] = new[] { ".###.", "#...#", "#....", "#.###", "#...#", "#...#", ".####" },
        ['H'] = new[] { "#...#", "#...#", "#...#", "#####", "#...#", "#...#", "#...#" },
        ['I'] = new[] { "###", ".#.", ".#.", ".#.", ".#.", ".#.", "###" },
        ['J'] = new[] { "..###", "...#.", "...#.", "...#.", "#..#.", "#..#.", ".##.." },
        ['K'] = new[] { "#...#", "#..#.", "#.#..", "##...", "#.#..", "#..#.", "#...#" },
        ['L'] = new[] { "#....", "#....", "#....", "#....", "#....", "#....", "#####" },
        ['M'] = new[] { "#...#", "##.##", "#.#.#", "#.#.#", "#...#", "#...#", "#...#" },
        ['N'] = new[] { "#...#", "##..#", "##..#", "#.#.#", "#..##", "#..##", "#...#" },
        ['O'] = new[] { ".###.", "#...#", "#...#", "#...#", "#...#", "#...#", ".###." },
        ['P'] = new[] { "####.", "#...#", "#...#", "####.", "#....", "#....", "#...." },
        ['Q'] = new[] { ".###.", "#...#", "#...#", "#...#", "#.#.#", "#..#.", ".##.#" },
        ['R'] = new[] { "####.", "#...#", "#...#", "####.", "#.#..", "#..#.", "#...#" },
        ['S'] = new[] { ".####", "#....", "#....", ".###.", "....#", "....#", "####." },
        ['T'] = new[] { "#####", "..#..", "..#..", "..#..", "..#..", "..#..", "..#.." },
        ['U'] = new[] { "#...#", "#...#", "#...#", "#...#", "#...#", "#...#", ".###." },
        ['V'] = new[] { "#...#", "#...#", "#...#", "#...#", "#...#", ".#.#.", "..#.." },
        ['W'] = new[] { "#...#", "#...#", "#...#", "#.#.#", "#.#.#", "##.##", "#...#" },
        ['X'] = new[] { "#...#", "#...#", ".#.#.", "..#..", ".#.#.", "#...#", "#...#" },
        ['Y'] = new[] { "#...#", "#...#", ".#.#.", "..#..", "..#..", "..#..", "..#.." },
        ['Z'] = new[] { "#####", "....#", "...#.", "..#..", ".#...", "#....", "#####" },
        [' '] = new[] { "...", "...", "...", "...", "...", "...", "..." },
        ['.'] = new[] { ".", ".", ".", ".", ".", ".", "#" },
        [':'] = new[] { ".", "#", ".", ".", ".", "#", "." },
        ['!'] = new[] { "#", "#", "#", "#", "#", ".", "#" },
        ['¡'] = new[] { "#", ".", "#", "#", "#", "#", "#" },
        ['$'] = new[] { ".....", "..#..", ".####", "#.#..", ".###.", "..#.#", "####.", "..#..", "....." },
    };

    static FuentePixel()
    {
        foreach ((char acentuada, char letra) in new[] { ('Á', 'A'), ('É', 'E'), ('Í', 'I'), ('Ó', 'O') })
            Letras[acentuada] = ConAcento(Letras[letra]);
    }

    // El acento agudo en las dos filas de arriba, cargado hacia la derecha de la letra.
    static string[] ConAcento(string[] base_)
    {
        int ancho = base_[0].Length;
        string[] filas = new string[Filas];
        filas[0] = new string('.', ancho - 2) + "#.";
        filas[1] = new string('.', ancho - 3) + "#..";
        if (ancho == 3) { filas[0] = "..#"; filas[1] = ".#."; }
        base_.CopyTo(filas, FilasAcento);
        return filas;
    }

    static string[] Forma(char c) => Letras.TryGetValue(c, out string[] forma) ? forma : Letras[' '];

    /// <summary>
    /// Ancho en píxeles de salida de las letras solas, con un píxel de letra entre una y otra:
    /// Ancho(prefijo + c) - Ancho(c) es donde empieza c.
    /// </summary>
    public static int Ancho(string texto, int escala)
    {
        if (string.IsNullOrEmpty(texto)) return 0;
        int ancho = texto.Length - 1;
        foreach (char c in texto) ancho += Forma(c)[0].Length;
        return ancho * escala;
    }

    /// <summary>
    /// Una textura nueva con el texto derecho y transparente alrededor. El margen es igual en los
    /// cuatro lados y deja lugar al contorno y a la sombra; sin ellos no hay margen.
    /// </summary>
    public static Texture2D Renderizar(string texto, int escala, Estilo estilo)
    {
        escala = Mathf.Max(1, escala);
        int margen = Mathf.Max(0, estilo.grosorContorno) + Mathf.Max(Mathf.Abs(estilo.sombraX), Mathf.Abs(estilo.sombraY));
        int ancho = Ancho(texto, escala) + 2 * margen, alto = Filas * escala + 2 * margen;

        // La tinta, con y = 0 arriba; guarda la fila de la letra para el degradé.
        int[] tinta = new int[ancho * alto];
        int x0 = margen;
        foreach (char c in texto ?? "")
        {
            string[] forma = Forma(c);
            int desde = Filas - forma.Length;
            for (int f = 0; f < forma.Length; f++)
                for (int col = 0; col < forma[f].Length; col++)
                {
                    if (forma[f][col] != '#') continue;
                    for (int dy = 0; dy < escala; dy++)
                        for (int dx = 0; dx < escala; dx++)
                            tinta[(margen + (desde + f) * escala + dy) * ancho + x0 + col * escala + dx] = desde + f + 1;
                }
            x0 += (forma[0].Length + 1) * escala;
        }

        bool[] borde = Engordar(tinta, ancho, alto, Mathf.Max(0, estilo.grosorContorno));
        Color[] pixeles = new Color[ancho * alto];
        for (int y = 0; y < alto; y++)
            for (int x = 0; x < ancho; x++)
            {
                int i = y * ancho + x;
                int sx = x - estilo.sombraX, sy = y - estilo.sombraY;
                Color c = Color.clear;
                if (sx >= 0 && sy >= 0 && sx < ancho && sy < alto && borde[sy * ancho + sx]) c = estilo.sombra;
                if (borde[i] && tinta[i] == 0) c = estilo.contorno;
                if (tinta[i] > 0)
                    c = Color.Lerp(estilo.arriba, estilo.abajo, Mathf.InverseLerp(FilasAcento + 1, Filas, tinta[i]));
                pixeles[(alto - 1 - y) * ancho + x] = c;
            }

        Texture2D textura = new Texture2D(ancho, alto, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        textura.SetPixels(pixeles);
        textura.Apply();
        return textura;
    }

    // La tinta engordada grosor píxeles para todos lados: por filas y después por columnas.
    static bool[] Engordar(int[] tinta, int ancho, int alto, int grosor)
    {
        bool[] filas = new bool[ancho * alto], todo = new bool[ancho * alto];
        for (int y = 0; y < alto; y++)
        {
            int ultima = -grosor - 1;
            for (int x = 0; x < ancho; x++)
                if (tinta[y * ancho + x] > 0) ultima = x;
                else if (x - ultima <= grosor) filas[y * ancho + x] = true;
            ultima = ancho + grosor;
            for (int x = ancho - 1; x >= 0; x--)
                if (tinta[y * ancho + x] > 0) { ultima = x; filas[y * ancho + x] = true; }
                else if (ultima - x <= grosor) filas[y * ancho + x] = true;
        }
        for (int x = 0; x < ancho; x++)
        {
            int ultima = -grosor - 1;
            for (int y = 0; y < alto; y++)
                if (filas[y * ancho + x]) { ultima = y; todo[y * ancho + x] = true; }
                else if (y - ultima <= grosor) todo[y * ancho + x] = true;
            ultima = alto + grosor;
            for (int y = alto - 1; y >= 0; y--)
                if (filas[y * ancho + x]) ultima = y;
                else if (ultima - y <= grosor) todo[y * ancho + x] = true;
        }
        return todo;
    }
}
