/*
 * Builds small pixel-art UI textures (panel frame, label, button in three states, and named icons)
 * on a grid of logical points, and also draws a progress bar. Each texture builder first looks up
 * a string key in a shared cache. On a miss it paints into a Hoja, clears the corners or outlines
 * the shape, converts the sheet with ATextura and stores the result under that key, so later calls
 * with the same arguments return the same Texture2D. Barra paints nothing into a texture: it
 * layers solid Sprites.Liso textures with GUI.DrawTexture, so it belongs inside OnGUI. Claro and
 * Oscuro derive every light and shadow tone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pinta interfaz "pintada a mano": marcos, etiquetas, botones e iconos generados por código,
/// con el mismo contorno y rampas de color que el resto del mundo. Lado de cada píxel: P.
/// Las marcas de esquina son transparentes, así lo de detrás asoma por las puntas.
/// </summary>
public static class ArtePixelUI
{
    /// <summary>
    /// Each logical point becomes a P×P block of texels in ATextura, so a 12×12 sheet yields a
    /// 24×24 texture.
    /// </summary>
    public const int P = 2;
    public const int BordeMarco = 10;
    public const int BordeEtiqueta = 4;
    public const int BordeBoton = 8;

    /// <summary>
    /// Keys start with the kind of texture ("marco_", "boton_", …), so different builders never
    /// collide. Nothing in this class removes entries, so each distinct colour or state combination
    /// stays allocated.
    /// </summary>
    static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
    public static readonly Color Contorno = new Color(0.05f, 0.04f, 0.08f);
    public static readonly Color Oro = new Color(0.86f, 0.66f, 0.26f);
    public static readonly Color OroLuz = new Color(1f, 0.9f, 0.56f);
    public static readonly Color OroSombra = new Color(0.5f, 0.32f, 0.12f);

    /// <summary>Marco panel: filo oro con luz y sombra, y un reborde interior en los tonos
    /// claro/oscuro de su relleno. <paramref name="brillante"/> es la variante que aclara el oro del filo.</summary>
    public static Texture2D Marco(Color relleno, bool brillante = false)
    {
        // The bool is appended as "True" or "False", so the plain and bright variants of the same
        // fill get separate entries.
        string clave = "marco_" + ColorUtility.ToHtmlStringRGBA(relleno) + brillante;
        if (cache.TryGetValue(clave, out var cacheado)) return cacheado;

        Color filo = brillante ? Claro(Oro, 0.15f) : Oro;
        Color luz = OroLuz;
        Color sombra = OroSombra;

        var hoja = new Hoja(12, 12);
        for (int y = 0; y < 12; y++)
        {
            for (int x = 0; x < 12; x++)
            {
                // dentro is the point's ring distance from the nearest edge: 0 is the outline, 1
                // the bevel, 2 the gold edge, 3 the inner rim and 4 or more the fill. For example,
                // (1,5) gives min(1,10,5,6) = 1.
                int dentro = Mathf.Min(Mathf.Min(x, 11 - x), Mathf.Min(y, 11 - y));
                Color c;
                // Ring 1 is light on row 1 and column 1, but not where those meet column or row
                // 10. For example, (10,1) fails the light test and takes sombra, which gives a
                // top-left lit, bottom-right shaded bevel.
                if (dentro == 0) c = Contorno;
                else if (dentro == 1) c = (y == 1 || x == 1) && x != 10 && y != 10 ? luz : (x == 10 || y == 10 ? sombra : filo);
                else if (dentro == 2) c = filo;
                else if (dentro == 3) c = (y == 3 || x == 3 ? Oscuro(relleno, 0.6f) : Contorno);
                else c = relleno;

                // This overrides the previous choice: the bottom and right sides of ring 3 (row or
                // column 8) become a lightened fill, while the top and left sides stay darkened.
                // The shared corners (3,8) and (8,3) end up light.
                if (dentro == 3 && (y == 8 || x == 8)) c = Claro(relleno, 0.12f);

                hoja.Punto(x, y, c);
            }
        }

        // The corners are cleared after the loop so the outline never shows at the tips. This lets
        // whatever is behind the frame show through there.
        foreach (var (x, y) in new (int, int)[] { (0, 0), (11, 0), (0, 11), (11, 11) })
        {
            hoja.Punto(x, y, Color.clear);
        }
        // The four corners of ring 2 get a highlight dot on top of the gold edge.
        foreach (var (x, y) in new (int, int)[] { (2, 2), (9, 2), (2, 9), (9, 9) })
        {
            hoja.Punto(x, y, luz);
        }

        var textura = hoja.ATextura();
        cache[clave] = textura;
        return textura;
    }

    /// <summary>Etiqueta pequeña: relleno y filo a media luz para títulos de bloque dentro de un marco.</summary>
    public static Texture2D Etiqueta(Color relleno, Color filo)
    {
        string clave = "etiqueta_" + ColorUtility.ToHtmlStringRGBA(relleno) + ColorUtility.ToHtmlStringRGBA(filo);
        if (cache.TryGetValue(clave, out var cacheado)) return cacheado;

        var hoja = new Hoja(6, 6);
        for (int y = 0; y < 6; y++)
        {
            for (int x = 0; x < 6; x++)
            {
                // On this 6×6 sheet, ring 1 is the inner band. Its row 1 takes the edge colour and
                // its row 4 is shaded. Row 1 appears at the top because ATextura flips rows.
                int dentro = Mathf.Min(Mathf.Min(x, 5 - x), Mathf.Min(y, 5 - y));
                Color c = dentro == 0 ? Contorno : relleno;
                if (dentro == 1 && y == 1) c = filo;
                if (dentro == 1 && y == 4) c = Oscuro(relleno, 0.7f);
                hoja.Punto(x, y, c);
            }
        }
        foreach (var (x, y) in new (int, int)[] { (0, 0), (5, 0), (0, 5), (5, 5) })
        {
            hoja.Punto(x, y, Color.clear);
        }

        var textura = hoja.ATextura();
        cache[clave] = textura;
        return textura;
    }

    /// <summary>Estados del botón: normal, encimado y apretado.</summary>
    public enum EstadoBoton { Normal, Encima, Apretado }

    /// <summary>Botón acuñado en estado normal/encimado/apretado: contorno oscuro, falso relieve arriba
    /// y sombra abajo, siguiendo el color del botón.</summary>
    public static Texture2D Boton(Color color, EstadoBoton estado)
    {
        string clave = "boton_" + ColorUtility.ToHtmlStringRGBA(color) + estado;
        if (cache.TryGetValue(clave, out var cacheado)) return cacheado;

        // Pressed darkens the fill to 86%, hover moves it 16% toward white, and normal keeps the
        // colour as given.
        Color relleno = estado == EstadoBoton.Apretado
            ? Oscuro(color, 0.86f)
            : estado == EstadoBoton.Encima ? Claro(color, 0.16f) : color;
        Color rebordeArriba = Claro(relleno, 0.35f);
        // The bottom bevel derives from the base colour, not the fill, so it is identical in the
        // normal and hover states.
        Color rebordeAbajo = Oscuro(color, 0.55f);

        var hoja = new Hoja(12, 12);
        bool apretado = estado == EstadoBoton.Apretado;
        for (int y = 0; y < 12; y++)
        {
            for (int x = 0; x < 12; x++)
            {
                Color c;
                // The order of tests matters. In the unpressed states, rows 9–10 are checked
                // before columns 1 and 10, so the bottom corners take the thick bottom bevel. When
                // pressed, only row 1 is darkened and there is no bottom bevel, so the face reads
                // as sunk.
                if (x == 0 || y == 0 || x == 11 || y == 11) c = Contorno;
                else if (!apretado && y >= 9) c = rebordeAbajo;
                else if (apretado && y == 1) c = Oscuro(relleno, 0.7f);
                else if (!apretado && y == 1) c = rebordeArriba;
                else if (!apretado && x == 1) c = Claro(relleno, 0.12f);
                else if (!apretado && x == 10) c = Oscuro(relleno, 0.85f);
                else c = relleno;
                hoja.Punto(x, y, c);
            }
        }
        foreach (var (x, y) in new (int, int)[] { (0, 0), (11, 0), (0, 11), (11, 11) })
        {
            hoja.Punto(x, y, Color.clear);
        }
        // The glint sits just inside the top-left corner and is dropped when pressed.
        if (!apretado) hoja.Punto(2, 2, Claro(rebordeArriba, 0.4f));

        var textura = hoja.ATextura();
        cache[clave] = textura;
        return textura;
    }

    /// <summary>Iconos 12x12 pintados a mano: moneda, nivel, estrella de reputación, calendario
    /// de semana, ventas y, por defecto, un coche.</summary>
    public static Texture2D Icono(string nombre)
    {
        // The key depends only on the name. Any unknown name falls to the default car and is
        // cached under its own key.
        string clave = "icono_" + nombre;
        if (cache.TryGetValue(clave, out var cacheado)) return cacheado;

        var hoja = new Hoja(12, 12);
        switch (nombre)
        {
            case "plata":
                // Three stacked circles form the coin. The middle one is raised half a point so
                // the shadow shows more at the bottom.
                hoja.Circulo(5.5f, 5.5f, 5.2f, OroSombra);
                hoja.Circulo(5.5f, 5f, 4.6f, Oro);
                hoja.Circulo(5.5f, 5.5f, 3.6f, Claro(Oro, 0.18f));
                hoja.Texto("$", 3, 1, OroSombra);
                hoja.Punto(3, 2, OroLuz);
                hoja.Punto(2, 3, OroLuz);
                break;
            case "nivel":
                Color pergamino = new Color(0.86f, 0.84f, 0.78f);
                Color cinta = new Color(0.86f, 0.2f, 0.2f);
                Color cintaLuz = new Color(0.98f, 0.96f, 0.92f);
                hoja.Rect(1, 1, 10, 2, new Color(0.4f, 0.42f, 0.52f));
                hoja.Rect(1, 3, 10, 8, pergamino);
                // The colour alternates every two columns, since x/2 % 2 is 0 for x = 0,1 and 1
                // for x = 2,3. This produces a striped ribbon across the full width.
                for (int x = 0; x < 12; x++) hoja.Punto(x, 3, (x / 2) % 2 == 0 ? cinta : cintaLuz);
                for (int x = 0; x < 12; x++) hoja.Punto(x, 4, (x / 2) % 2 == 0 ? cinta : cintaLuz);
                for (int x = 1; x < 11; x += 2) hoja.Punto(x, 5, (x / 2) % 2 == 0 ? Oscuro(cinta, 0.7f) : new Color(0.75f, 0.74f, 0.7f));
                hoja.Rect(2, 7, 4, 3, new Color(0.5f, 0.72f, 0.9f));
                hoja.Punto(2, 7, new Color(0.85f, 0.95f, 1f));
                hoja.Rect(7, 7, 3, 4, new Color(0.45f, 0.3f, 0.18f));
                hoja.Punto(9, 9, Oro);
                break;
            case "reputacion":
                Vector2 centroEstrella = new Vector2(5.5f, 6.2f);
                for (int y = 0; y < 12; y++)
                {
                    for (int x = 0; x < 12; x++)
                    {
                        // Each pixel is sampled at its centre. After the two offsets, p = (x -
                        // 5.5, y - 6.2), so the star is centred at point (5.5, 6.2) with outer
                        // radius 6 and inner radius 2.5.
                        if (DentroDeEstrella(new Vector2(x + 0.5f, y + 0.5f) - centroEstrella - new Vector2(0.5f, 0.5f), 6f, 2.5f))
                        {
                            // The row picks the shade: above row 5 is light, below row 7 is
                            // shadow, and the middle rows are plain gold.
                            hoja.Punto(x, y, y < 5 ? OroLuz : y > 7 ? OroSombra : Oro);
                        }
                    }
                }
                hoja.Punto(5, 4, Color.white);
                break;
            case "semana":
                hoja.Rect(1, 2, 10, 9, new Color(0.96f, 0.95f, 0.92f));
                hoja.Rect(1, 2, 10, 3, new Color(0.82f, 0.2f, 0.2f));
                hoja.Punto(3, 1, new Color(0.55f, 0.56f, 0.62f));
                hoja.Punto(8, 1, new Color(0.55f, 0.56f, 0.62f));
                // This loop draws two rows of day dots (rows 6 and 8) at columns 2, 4, 6 and 8.
                for (int y = 6; y < 10; y += 2)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        hoja.Punto(2 + x * 2, y, new Color(0.45f, 0.46f, 0.52f));
                    }
                }
                hoja.Punto(8, 8, new Color(0.82f, 0.2f, 0.2f));
                break;
            case "vendidos":
                hoja.Circulo(3.5f, 4.5f, 3f, Oro);
                // Clearing the centre turns the disc into a ring. Contornear later outlines the
                // hole as well, because its pixels are transparent and sit next to solid ones.
                hoja.Circulo(3.5f, 4.5f, 1.2f, Color.clear);
                hoja.Rect(6, 4, 5, 2, new Color(0.75f, 0.77f, 0.82f));
                hoja.Rect(9, 6, 1, 2, new Color(0.75f, 0.77f, 0.82f));
                hoja.Rect(7, 6, 1, 1, new Color(0.75f, 0.77f, 0.82f));
                hoja.Punto(2, 3, OroLuz);
                break;
            default:
                Color rojo = new Color(0.86f, 0.2f, 0.2f);
                hoja.Rect(1, 5, 10, 4, rojo);
                hoja.Rect(3, 3, 5, 2, rojo);
                hoja.Rect(4, 3, 3, 2, new Color(0.6f, 0.8f, 0.92f));
                hoja.Rect(1, 5, 10, 1, Claro(rojo, 0.3f));
                hoja.Punto(10, 6, new Color(1f, 0.95f, 0.6f));
                hoja.Circulo(3.5f, 9f, 1.6f, new Color(0.12f, 0.12f, 0.15f));
                hoja.Circulo(8.5f, 9f, 1.6f, new Color(0.12f, 0.12f, 0.15f));
                hoja.Punto(3, 9, new Color(0.7f, 0.7f, 0.75f));
                hoja.Punto(8, 9, new Color(0.7f, 0.7f, 0.75f));
                break;
        }
        // Every icon is outlined last, so the outline wraps whatever shape the case drew.
        hoja.Contornear(Contorno);

        var textura = hoja.ATextura();
        cache[clave] = textura;
        return textura;
    }

    /// <summary>Prueba si un punto cae dentro de una estrella de cinco puntas centrada en origen.</summary>
    static bool DentroDeEstrella(Vector2 p, float radioAfuera, float radioAdentro)
    {
        Vector2[] vertices = new Vector2[10];
        for (int i = 0; i < 10; i++)
        {
            // The first vertex is at angle -π/2, which lands on negative y. Because point rows run
            // downward in the sheet, that makes the star point up. Vertices then alternate between
            // outer and inner radius every 36°.
            float angulo = -Mathf.PI / 2f + i * Mathf.PI / 5f;
            float radio = i % 2 == 0 ? radioAfuera : radioAdentro;
            vertices[i] = new Vector2(Mathf.Cos(angulo) * radio, Mathf.Sin(angulo) * radio);
        }
        bool dentro = false;
        for (int i = 0, j = 9; i < 10; j = i++)
        {
            // This is the even-odd ray test: it toggles for each edge the horizontal ray to the
            // right of p crosses. The first condition requires the two endpoints to lie on
            // opposite sides of p.y, so the division in the second condition never has a zero
            // denominator.
            bool cruza = (vertices[i].y > p.y) != (vertices[j].y > p.y) &&
                         p.x < (vertices[j].x - vertices[i].x) * (p.y - vertices[i].y) / (vertices[j].y - vertices[i].y) + vertices[i].x;
            if (cruza) dentro = !dentro;
        }
        return dentro;
    }

    /// <summary>Barra de progreso: contorno, fondo oscuro y la parte llena del color recibido, con
    /// reflejo arriba, sombra abajo y un filo claro al final.</summary>
    public static void Barra(Rect zona, float fraccion, Color color)
    {
        // The outline is drawn full size and the interior is inset by half the thickness on each
        // side. For example, zona 100×12 gives an interior of 98×10 at +1,+1; fraccion 0.5 then
        // fills 49 wide with stripes of floor(10/3) = 3.
        int grosor = 2;
        GUI.DrawTexture(zona, Sprites.Liso(Contorno));
        Rect interior = new Rect(zona.x + grosor * 0.5f, zona.y + grosor * 0.5f, zona.width - grosor, zona.height - grosor);
        GUI.DrawTexture(interior, Sprites.Liso(new Color(0.14f, 0.13f, 0.2f)));
        // Clamp01 keeps values below 0 or above 1 from drawing outside the track.
        float ancho = interior.width * Mathf.Clamp01(fraccion);
        // A zero fill returns here, so no reflection or shadow stripes appear on an empty bar.
        if (ancho <= 0f) return;
        Rect llena = new Rect(interior.x, interior.y, ancho, interior.height);
        GUI.DrawTexture(llena, Sprites.Liso(color));
        float reflejo = Mathf.Max(1f, Mathf.Floor(interior.height / 3f));
        GUI.DrawTexture(new Rect(llena.x, llena.y, llena.width, reflejo), Sprites.Liso(Claro(color, 0.35f)));
        GUI.DrawTexture(new Rect(llena.x, llena.yMax - reflejo, llena.width, reflejo), Sprites.Liso(Oscuro(color, 0.75f)));
        // The bright tip is drawn only when the fill is wider than 4, so it never covers a sliver
        // on its own.
        if (ancho > grosor * 2f) GUI.DrawTexture(new Rect(llena.xMax - grosor, llena.y, grosor, llena.height), Sprites.Liso(Claro(color, 0.5f)));
    }

    /// <summary>
    /// The colour is moved fraction f toward white while its alpha is restored. For example, f =
    /// 0.35 goes 35% of the way to white.
    /// </summary>
    static Color Claro(Color c, float f)
    {
        Color r = Color.Lerp(c, Color.white, f);
        r.a = c.a;
        return r;
    }

    /// <summary>
    /// Each channel is scaled by f with alpha kept: 1 leaves the colour unchanged and 0.5 halves
    /// it.
    /// </summary>
    static Color Oscuro(Color c, float f)
    {
        return new Color(c.r * f, c.g * f, c.b * f, c.a);
    }

    /// <summary>
    /// Hoja is a row-major colour buffer in which y = 0 is the top row, and it starts fully
    /// transparent.
    /// </summary>
    class Hoja
    {
        public readonly int ancho;
        public readonly int alto;
        readonly Color[] px;

        public Hoja(int ancho, int alto)
        {
            this.ancho = ancho;
            this.alto = alto;
            px = new Color[ancho * alto];
        }

        public void Punto(int x, int y, Color c)
        {
            // Writes outside the sheet are dropped silently, so shapes may overrun the edges, as
            // the ribbon loops do.
            if (x < 0 || y < 0 || x >= ancho || y >= alto) return;
            px[y * ancho + x] = c;
        }

        public Color Leer(int x, int y)
        {
            if (x < 0 || y < 0 || x >= ancho || y >= alto) return Color.clear;
            return px[y * ancho + x];
        }

        /// <summary>Rellena un rectángulo de píxeles (i columna, j fila) con un único color.</summary>
        public void Rect(int x, int y, int w, int h, Color c)
        {
            // A zero or negative width or height draws nothing.
            for (int j = y; j < y + h; j++)
            {
                for (int i = x; i < x + w; i++)
                {
                    Punto(i, j, c);
                }
            }
        }

        /// <summary>Rellena un círculo de radio <paramref name="r"/> px centrado en (cx, cy).</summary>
        public void Circulo(float cx, float cy, float r, Color c)
        {
            for (int y = 0; y < alto; y++)
            {
                for (int x = 0; x < ancho; x++)
                {
                    float dx = x - cx;
                    float dy = y - cy;
                    // The +0.3 widens the edge slightly. For example, r = 1.2 gives a limit of
                    // 1.74, which includes (±1,0) but not (±1,±1).
                    if (dx * dx + dy * dy <= r * r + 0.3f) Punto(x, y, c);
                }
            }
        }

        /// <summary>Pinta el color <paramref name="c"/> en cada pixel transparente con un
        /// vecino sólido (borde del icono).</summary>
        public void Contornear(Color c)
        {
            // Neighbours are read from the snapshot, so newly painted outline pixels don't spread
            // further and the outline stays one point thick. Only the four side neighbours count,
            // so diagonal gaps stay open.
            Color[] original = (Color[])px.Clone();
            for (int y = 0; y < alto; y++)
            {
                for (int x = 0; x < ancho; x++)
                {
                    if (original[y * ancho + x].a > 0f) continue;
                    bool vecino = false;
                    for (int i = 0; i < 4 && !vecino; i++)
                    {
                        int nx = x + (i == 0 ? -1 : i == 1 ? 1 : 0);
                        int ny = y + (i == 2 ? -1 : i == 3 ? 1 : 0);
                        if (nx >= 0 && ny >= 0 && nx < ancho && ny < alto && original[ny * ancho + nx].a > 0f) vecino = true;
                    }
                    if (vecino) px[y * ancho + x] = c;
                }
            }
        }

        public void Texto(string texto, int x, int y, Color color)
        {
            // Scale 1 with no outline or shadow, so only the glyph body is copied.
            var estilo = new FuentePixel.Estilo
            {
                arriba = color,
                abajo = color,
                contorno = Color.clear,
                grosorContorno = 0,
                sombra = Color.clear,
            };
            Texture2D fuente = FuentePixel.Renderizar(texto, 1, estilo);
            Color[] fuentePx = fuente.GetPixels();
            for (int fy = 0; fy < fuente.height; fy++)
            {
                for (int fx = 0; fx < fuente.width; fx++)
                {
                    // Font pixels above half alpha are painted in one flat colour. Rows are
                    // flipped because GetPixels returns the bottom row first, while Hoja rows run
                    // downward.
                    if (fuentePx[fy * fuente.width + fx].a > 0.5f)
                    {
                        Punto(x + fx, y + (fuente.height - 1 - fy), color);
                    }
                }
            }
        }

        /// <summary>Textura de los iconos/marcos al doble de tamaño (cada punto ocupa 2x2), sin
        /// filtro y con borde fijo.</summary>
        public Texture2D ATextura()
        {
            // Point filtering and no mipmaps keep the blocks crisp when scaled, and Clamp stops
            // the edges from bleeding across when the texture tiles.
            var textura = new Texture2D(ancho * P, alto * P, TextureFormat.RGBA32, false);
            textura.filterMode = FilterMode.Point;
            textura.wrapMode = TextureWrapMode.Clamp;
            var mapa = new Color[ancho * P * alto * P];
            for (int y = 0; y < alto; y++)
            {
                for (int x = 0; x < ancho; x++)
                {
                    Color c = px[y * ancho + x];
                    // Sheet row y goes to texture row (alto-1-y)·P, because texture rows count
                    // from the bottom. For example, with alto 12 and P 2, y = 0 fills texture rows
                    // 22 and 23.
                    int fila = (alto - 1 - y) * P;
                    for (int dy = 0; dy < P; dy++)
                    {
                        for (int dx = 0; dx < P; dx++)
                        {
                            mapa[(fila + dy) * ancho * P + x * P + dx] = c;
                        }
                    }
                }
            }
            textura.SetPixels(mapa);
            // makeNoLongerReadable false keeps the pixel data on the CPU after upload.
            textura.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return textura;
        }
    }
}
