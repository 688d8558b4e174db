using System.Collections.Generic;
using UnityEngine;

// Fábrica de sprites "vectoriales" hechos a base de píxeles renderizados a
// textura en memoria. Todo lo que ves dentro de la empresa sale de acá: con un
// 4K de pantalla y un estudio de arte por encima, ningún PNG de 24 píxeles que
// hubiera comprado alcanzaba. Dibujar en código lo deja nítido en toda
// resolución y nos da algo que no tenía nadie más.
public static class Sprites
{
    public const int PixelesPorUnidad = 32;

    /// <summary>
    /// Unity textures can only be created from the main thread, and neither dictionary has locking.
    /// All these builders must run there.
    /// </summary>
    static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
    static readonly Dictionary<string, Sprite[]> cacheCuadros = new Dictionary<string, Sprite[]>();

    // ───── Utilidades de color ─────────────────────────────────────────────
    static Color Oscuro(Color c, float factor) => new Color(c.r * factor, c.g * factor, c.b * factor, c.a);
    static Color Claro(Color c, float factor) => Color.Lerp(c, Color.white, factor);
    /// <summary>
    /// Keeps the alpha of the first colour. A ramp built from an opaque colour stays opaque even
    /// though TonoSombra and TonoLuz are mixed in.
    /// </summary>
    static Color Mezcla(Color a, Color b, float t) { var c = Color.Lerp(a, b, t); c.a = a.a; return c; }
    static Color ConAlfa(Color c, float a) => new Color(c.r, c.g, c.b, a);

    // Toda la familia arranca del mismo tinte oscuro (sombras frías) y del
    // cálido (luz). Cada sprite no recibe un color suelto: recibe una rampa de
    // cinco, y eso es lo que lo amarra a todos los demás.
    static readonly Color TonoSombra = new Color(0.20f, 0.14f, 0.36f);
    static readonly Color TonoLuz = new Color(1.00f, 0.94f, 0.72f);

    static Color[] Rampa(Color c)
    {
        // Plain average, not perceptual luminance. Pure blue (0,0,1) scores 0.33 and skips the
        // dark boost.
        var luminancia = (c.r + c.g + c.b) / 3f;
        // Los tonos muy oscuros casi no se pueden aclarar, por eso les sumamos
        // un poco de base: si no, el pelo negro se pierde contra la silueta.
        var base_ = luminancia < 0.25f ? 0.20f : 0f;
        // Index 0 is the darkest and 4 the lightest, and index 2 is always the input colour
        // unchanged. Callers rely on this order: 1 means shadow side, 3 means lit side, 4 means
        // highlight.
        return new[]
        {
            Mezcla(Oscuro(c, 0.46f), TonoSombra, 0.30f),
            Mezcla(Oscuro(c, 0.70f), TonoSombra, 0.14f),
            c,
            Mezcla(Claro(c, 0.22f + base_), TonoLuz, 0.10f),
            Mezcla(Claro(c, 0.58f + base_), TonoLuz, 0.12f),
        };
    }

    // Trama Bayer: hace que entre dos tonos no parpadee un píxel suelto, y de
    // paso le da a las superficies esa textura de "icono hecho a mano".
    static readonly int[] Bayer = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };
    /// <summary>
    /// Lights a pixel when t*16 is above its Bayer threshold plus 0.5, so t = 0 lights nothing, t =
    /// 1 lights all 16 cells and t = 0.5 lights 8 of them (thresholds 0..7). The 4x4 pattern
    /// repeats every 4 pixels in x and y.
    /// </summary>
    static bool Trama(int x, int y, float t) => t * 16f > Bayer[(y & 3) * 4 + (x & 3)] + 0.5f;

    static float Azar(int x, int y, int semilla)
    {
        unchecked
        {
            // This integer hash mixes the coordinates and the seed. The same (x, y, semilla)
            // always gives the same value, so every texture comes out identical on every run and
            // every call. unchecked makes the products wrap instead of throwing in a checked
            // build.
            uint h = (uint)(x * 374761393 + y * 668265263 + semilla * 1442695041);
            h = (h ^ (h >> 13)) * 1274126177;
            h = h ^ (h >> 16);
            // Keeps the low 24 bits and divides by 2^24, so the result is in [0, 1). The largest
            // value is 16777215/16777216, never 1.
            return (h & 0xFFFFFF) / (float)0x1000000;
        }
    }

    // Ruido pero de verdad continuo y sin blancos: antes lo resolvíamos
    // muestreando en grilla, y queda mal porque a veces todos los píxeles
    // caían sobre la misma intersección y reventaban en blanco puro sobre la
    // losa — el "puntito blanco" que se veía por todos lados. Acá interpolamos
    // entre los valores de la grilla con un smoothstep (un FMA Perlin barato):
    // el ruido queda acotado, sin extremos, y varía de verdad píxel a píxel.
    static float RuidoSuave(float x, float y, float celda, int semilla)
    {
        float gx = x / celda, gy = y / celda;
        // FloorToInt, rather than a cast, sends negative coordinates to the cell below. For
        // example, -0.5 lands in cell -1, not cell 0.
        float ix = Mathf.FloorToInt(gx), iy = Mathf.FloorToInt(gy);
        float fx = gx - ix, fy = gy - iy;
        // Smoothstep fade 3f² − 2f³. At f = 0.5 it gives 0.5, and its slope is zero at both cell
        // edges, so there are no creases at grid lines.
        fx = fx * fx * (3f - 2f * fx);
        fy = fy * fy * (3f - 2f * fy);
        float v00 = Azar((int)ix, (int)iy, semilla);
        float v10 = Azar((int)ix + 1, (int)iy, semilla);
        float v01 = Azar((int)ix, (int)iy + 1, semilla);
        float v11 = Azar((int)ix + 1, (int)iy + 1, semilla);
        // Bilinear blend of the four corner hashes. The result always lies between the smallest
        // and largest corner, so it stays inside [0, 1). For example, x = 33 with celda = 22 gives
        // gx = 1.5, which is halfway between columns 1 and 2.
        return Mathf.Lerp(Mathf.Lerp(v00, v10, fx), Mathf.Lerp(v01, v11, fx), fy);
    }

    // ───── Lienzo ──────────────────────────────────────────────────────────
    class Lienzo
    {
        public readonly int ancho, alto;
        readonly Color32[] pixeles;

        public Lienzo(int ancho, int alto)
        {
            this.ancho = ancho; this.alto = alto;
            pixeles = new Color32[ancho * alto];
        }

        public bool Dentro(int x, int y) => x >= 0 && y >= 0 && x < ancho && y < alto;

        public void Punto(int x, int y, Color color)
        {
            if (!Dentro(x, y)) return;
            // Alpha of 0.999 or more overwrites the pixel outright. Anything lower goes through
            // the blend below, so repeated translucent strokes on the same pixel build up instead
            // of replacing each other.
            if (color.a >= 0.999f) { pixeles[y * ancho + x] = color; return; }
            var pasada = (Color)pixeles[y * ancho + x];
            // Standard "over" compositing with straight alpha. For example, (1,0,0,0.5) over an
            // opaque (0,0,1,1) gives a = 1 and a colour of (0.5,0,0.5). Over an empty pixel the
            // result is exactly the incoming colour and alpha.
            float a = color.a + pasada.a * (1f - color.a);
            // Only a fully transparent stroke on a fully transparent pixel reaches this point.
            // That pixel is left as it was, and the division below never sees zero.
            if (a <= 0f) return;
            // Multiplying by alpha also scales the alpha channel, but the next line overwrites it.
            // The stored Color32 then rounds every channel to a step of 1/255.
            var mezclado = (color * color.a + pasada * pasada.a * (1f - color.a)) / a;
            mezclado.a = a;
            pixeles[y * ancho + x] = mezclado;
        }

        public Color Leer(int x, int y) => Dentro(x, y) ? (Color)pixeles[y * ancho + x] : Color.clear;
        public bool Lleno(int x, int y) => Dentro(x, y) && pixeles[y * ancho + x].a != 0;

        public void Rect(int x, int y, int w, int h, Color color)
        {
            // A zero or negative width or height draws nothing.
            for (int j = y; j < y + h; j++)
                for (int i = x; i < x + w; i++) Punto(i, j, color);
        }

        public void RectRedondo(int x, int y, int w, int h, int radio, Color color)
        {
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    // dx is how far the column lies beyond the inner straight section. Radius 0
                    // gives a plain rectangle. With w = 10 and radius 3, column 0 is 3 out and
                    // column 5 is 0.
                    int dx = Mathf.Max(0, Mathf.Max(radio - i, i - (w - 1 - radio)));
                    int dy = Mathf.Max(0, Mathf.Max(radio - j, j - (h - 1 - radio)));
                    if (dx * dx + dy * dy <= radio * radio) Punto(x + i, y + j, color);
                }
        }

        public void Circulo(float cx, float cy, float radio, Color color)
        {
            for (int j = Mathf.FloorToInt(cy - radio); j <= Mathf.CeilToInt(cy + radio); j++)
                for (int i = Mathf.FloorToInt(cx - radio); i <= Mathf.CeilToInt(cx + radio); i++)
                {
                    float dx = i - cx, dy = j - cy;
                    // The extra quarter includes pixels half a pixel past the radius. With radius
                    // 2, a pixel 2 across and 0.5 up still counts.
                    if (dx * dx + dy * dy <= radio * radio + 0.25f) Punto(i, j, color);
                }
        }

        public void Elipse(float cx, float cy, float rx, float ry, Color color)
        {
            for (int j = Mathf.FloorToInt(cy - ry); j <= Mathf.CeilToInt(cy + ry); j++)
                for (int i = Mathf.FloorToInt(cx - rx); i <= Mathf.CeilToInt(cx + rx); i++)
                {
                    // Radii are floored at 0.5 so a zero radius never divides by zero. The 1.05
                    // limit fattens the edge slightly.
                    float dx = (i - cx) / Mathf.Max(0.5f, rx), dy = (j - cy) / Mathf.Max(0.5f, ry);
                    if (dx * dx + dy * dy <= 1.05f) Punto(i, j, color);
                }
        }

        public void Linea(int x0, int y0, int x1, int y1, Color color)
        {
            int dx = Mathf.Abs(x1 - x0), sx = x0 < x1 ? 1 : -1;
            int dy = -Mathf.Abs(y1 - y0), sy = y0 < y1 ? 1 : -1;
            // Integer Bresenham: both endpoints are drawn and every step moves toward the end
            // point, so the loop always stops.
            int err = dx + dy;
            while (true)
            {
                Punto(x0, y0, color);
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
        }

        // El contorno, además de lavar todo lo dibujado, se tiñe con el color
        // del sprite: es lo que lo funde con el resto de la pintura y le saca
        // ese aspecto de recorte pegado.
        public void Contornear(Color tinte, float mezclaTinte = 0.55f)
        {
            // Neighbours are read from this snapshot, not from the live array. Outline pixels
            // written in this pass can't seed further outline, so the line stays exactly one pixel
            // thick.
            var copia = (Color32[])pixeles.Clone();
            for (int j = 0; j < alto; j++)
                for (int i = 0; i < ancho; i++)
                {
                    // 40 out of 255 is the "empty" cutoff. Faint translucent pixels, such as the
                    // 0.28 to 0.35 alpha drop shadows, count as empty and get painted over when
                    // they touch a solid shape.
                    if (copia[j * ancho + i].a > 40) continue;
                    Color vecino = Color.clear;
                    float mas = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        int x = i + (k == 0 ? -1 : k == 1 ? 1 : 0);
                        int y = j + (k == 2 ? -1 : k == 3 ? 1 : 0);
                        // Only the four edge neighbours count, never diagonals. A shape's outer
                        // corners therefore get no outline pixel.
                        if (x < 0 || y < 0 || x >= ancho || y >= alto) continue;
                        var c = copia[y * ancho + x];
                        // A neighbour needs alpha above 150 to spawn outline, so translucent
                        // shadows and glass never get one. When two neighbours tie, the first one
                        // found wins, in the order left, right, below, above.
                        if (c.a > 150 && c.a > mas) { mas = c.a; vecino = c; }
                    }
                    if (mas <= 0) continue;
                    // Outline colour is the neighbour darkened to 32%, then pulled toward the tint
                    // by mezclaTinte. At 0.55 the tint dominates; with the 0.65 used for people,
                    // even more so.
                    var linea = Color.Lerp(Oscuro(vecino, 0.32f), tinte, mezclaTinte);
                    linea.a = 1; // bien opaco: un contorno a medio traslúcido se ve sucio
                    pixeles[j * ancho + i] = linea;
                }
        }

        public void Pegar(Texture2D textura, int x, int y)
        {
            // GetPixels needs a CPU-readable texture. Only pixels with some alpha are blended in,
            // and parts outside the canvas are clipped by Punto.
            var src = textura.GetPixels();
            for (int j = 0; j < textura.height; j++)
                for (int i = 0; i < textura.width; i++)
                {
                    var c = src[j * textura.width + i];
                    if (c.a > 0f) Punto(x + i, y + j, c);
                }
        }

        public Sprite ASprite(Vector2 pivote)
        {
            // Every call creates a new texture. The caches keep each one alive for the rest of the
            // run, since nothing ever removes an entry.
            var t = new Texture2D(ancho, alto, TextureFormat.RGBA32, false);
            // Point filtering keeps hard pixel edges when scaled. Clamp stops the opposite edge
            // from bleeding in at the border.
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            t.SetPixels32(pixeles);
            // No mipmaps are built and the texture stays readable on the CPU.
            t.Apply(false, false);
            // 32 texture pixels make one world unit.
            return Sprite.Create(t, new Rect(0, 0, ancho, alto), pivote, PixelesPorUnidad, 0, SpriteMeshType.FullRect);
        }
    }

    static Sprite Guardar(string clave, Lienzo l)
    {
        var sprite = l.ASprite(new Vector2(0.5f, 0.5f));
        // An existing entry with the same key is replaced.
        cache[clave] = sprite;
        return sprite;
    }

    // ═══════════════════════════════════════════════════════════════════════
    // AUTOS — perspectiva cenital con altura
    // ═══════════════════════════════════════════════════════════════════════

    // Una carrocería es un perfil: cuánto mide el frente, dónde arranca el
    // techo, por dónde va el contorno. El mismo código dibuja el sedán y el
    // utilitario, así que sumar modelos es sumar números, no pintura.
    struct Forma
    {
        public int largo;       // eje del auto, en píxeles
        public int ancho;       // hombros
        public int radio;       // redondez de las esquinas
        public int cabinaDesde; // dónde arranca el techo, medido desde atrás
        public int cabinaHasta;
        public int parabrisas;  // qué tan inclinado está el vidrio
        public int luneta;
        public int ejeTrasero, ejeDelantero;
        public float cintura;   // cuánto se mete el costado al medio (los autos reales no son cajas)
    }

    static Forma FormaDe(Carroceria c)
    {
        switch (c)
        {
            case Carroceria.Compacto:
                return new Forma { largo = 50, ancho = 26, radio = 8, cabinaDesde = 8, cabinaHasta = 35, parabrisas = 7, luneta = 5, ejeTrasero = 10, ejeDelantero = 39 };
            case Carroceria.Pickup:
                return new Forma { largo = 64, ancho = 28, radio = 5, cabinaDesde = 28, cabinaHasta = 48, parabrisas = 7, luneta = 3, ejeTrasero = 12, ejeDelantero = 51 };
            case Carroceria.Furgon:
                return new Forma { largo = 62, ancho = 30, radio = 4, cabinaDesde = 3, cabinaHasta = 50, parabrisas = 8, luneta = 0, ejeTrasero = 11, ejeDelantero = 49 };
            case Carroceria.Suv:
                return new Forma { largo = 60, ancho = 30, radio = 6, cabinaDesde = 7, cabinaHasta = 44, parabrisas = 7, luneta = 4, ejeTrasero = 11, ejeDelantero = 47 };
            case Carroceria.Deportivo:
                return new Forma { largo = 60, ancho = 26, radio = 8, cabinaDesde = 17, cabinaHasta = 39, parabrisas = 8, luneta = 6, ejeTrasero = 12, ejeDelantero = 46, cintura = 1.2f };
            default:
                return new Forma { largo = 58, ancho = 27, radio = 7, cabinaDesde = 12, cabinaHasta = 41, parabrisas = 8, luneta = 6, ejeTrasero = 11, ejeDelantero = 45, cintura = 0.5f };
        }
    }

    // Semiancho de la carrocería en cada corte: las puntas se redondean, los
    // guardabarros se hacen sentir. Sin esto, todos los autos son tortas.
    static float MedioAncho(Forma f, float u)
    {
        float mitad = f.ancho / 2f;
        float r = f.radio;
        // Distance to the nearer end of the body. Only the first and last radio pixels get their
        // corners rounded.
        float cerca = Mathf.Min(u, f.largo - 1 - u);
        if (cerca < r)
        {
            float d = r - cerca;
            // Takes the circular corner off the half-width. Default sedan: ancho 27 gives 13.5,
            // radio 7. At u = 0 the half-width drops to 6.5; at u = 3 it is 13.5 − (7 − √33) ≈
            // 12.24.
            mitad -= r - Mathf.Sqrt(Mathf.Max(0, r * r - d * d));
        }
        // entre los ejes el costado se mete: la cintura del auto
        float cerEje = Mathf.InverseLerp(f.ejeTrasero, f.ejeDelantero, u);
        if (cerEje > 0 && cerEje < 1) mitad -= f.cintura * Mathf.Sin(cerEje * Mathf.PI);
        return mitad;
    }

    public static Sprite Auto(Carroceria carroceria, Color color)
    {
        // The key uses RGB only. Colours that differ only in alpha share one cached sprite.
        string clave = "auto_" + carroceria + "_" + ColorUtility.ToHtmlStringRGB(color);
        if (cache.TryGetValue(clave, out var ya)) return ya;

        var f = FormaDe(carroceria);
        // El eje largo va de lado a lado: así el auto mira a la derecha y el
        // código lo manda donde corresponda sin tener que rotar nada.
        const int LARGO_LIENZO = 72, ANCHO_LIENZO = 40;
        // 72 pixels leaves room for the longest body (64, pickup) with 4 pixels free on each side.
        // Bodies wider than 40 would be clipped.
        var l = new Lienzo(LARGO_LIENZO, ANCHO_LIENZO);
        int izq = (LARGO_LIENZO - f.largo) / 2;
        // 19.5 puts the body's centre line between rows 19 and 20, so both halves get the same
        // number of rows.
        float cy = ANCHO_LIENZO / 2f - 0.5f;

        var rampa = Rampa(color);
        // Carrocería y vidrios no comparten rampa: si no, un auto rojo tiene
        // un parabrisas color ladrillo y desaparece. El vidrio lo piensa azul
        // siempre, como en la vida real.
        var sombra = new Color(0.10f, 0.09f, 0.12f);
        var borde = new Color(0.24f, 0.23f, 0.27f);
        var cromo = new Color(0.62f, 0.64f, 0.70f);
        var vidrioBajo = new Color(0.17f, 0.24f, 0.34f);
        var vidrioAlto = new Color(0.28f, 0.40f, 0.52f);
        var vidrioReflejo = new Color(0.62f, 0.78f, 0.88f);
        var luz = new Color(1.00f, 0.97f, 0.80f);
        var luz2 = new Color(0.72f, 0.74f, 0.80f);
        var rojo = new Color(0.86f, 0.14f, 0.16f);
        var rojoSombra = new Color(0.48f, 0.05f, 0.10f);
        var negro = new Color(0.14f, 0.13f, 0.16f);
        bool deportivo = carroceria == Carroceria.Deportivo;

        // ─── Ruedas: por debajo de todo, salen por fuera de la carrocería ───
        foreach (int ejeX in new[] { f.ejeTrasero, f.ejeDelantero })
        {
            int cx = izq + ejeX;
            foreach (int a in new[] { -1, 1 })
            {
                float mitad = MedioAncho(f, ejeX);
                // The tyre spans from 2 px inside the body edge to 1.6 px outside it. Sedan rear
                // axle: half-width 13.5, so the rows run 31..35 on one side and 4..8 on the other,
                // over 10 columns.
                int y0 = Mathf.RoundToInt(cy + a * (mitad - 2f));
                int y1 = Mathf.RoundToInt(cy + a * (mitad + 1.6f));
                int lo = Mathf.Min(y0, y1), hi = Mathf.Max(y0, y1);
                for (int x = cx - 5; x <= cx + 4; x++)
                    for (int y = lo; y <= hi; y++)
                    {
                        // goma lisa y una mínima tracción: a esta escala un
                        // dibujito, no un neumático fotorrealista
                        bool banda = (x + y & 1) == 0 && (y == lo || y == hi);
                        l.Punto(x, y, banda ? borde : sombra);
                    }
                // el brillo de la llanta del lado que se ve
                if (a == 1) l.Punto(cx - 1, hi, cromo);
            }
        }

        // ─── Carrocería: el perfil, de abajo a arriba ───
        for (int u = 0; u < f.largo; u++)
        {
            float mitad = MedioAncho(f, u);
            for (int v = 0; v < ANCHO_LIENZO; v++)
            {
                float d = v - cy;
                if (Mathf.Abs(d) > mitad) continue;
                float pos = d / mitad; // -1 izquierda .. 1 derecha
                // Bandas a propósito y no una escalerita de ancho parejo: el
                // costado pinta sólo dos tonos (medio tinte, puño de sombra) y
                // quedaba un poco liso al lado de los vidrios. La banda más
                // ancha es media tinta — ahí el auto se defiende solo del
                // color de la losa — y el puño oscuro va más angosto, donde
                // no compite con nada. La punta de cada lado lleva luz.
                int banda = 2;
                // Bands by fraction of the half-width: above 0.84 is lit, below −0.62 shadow,
                // below −0.9 the darkest. Everything else keeps the base colour.
                if (pos > 0.84f) banda = 3;
                if (pos < -0.62f) banda = 1;
                if (pos < -0.9f) banda = 0;
                // The first two and last two columns are never lighter than band 1. This darkens
                // both bumpers.
                if (u <= 1 || u >= f.largo - 2) banda = Mathf.Min(banda, 1);
                var col = rampa[banda];
                // una costura fina entre la mitad de arriba y la de abajo: le
                // da a la chapa un pliegue en vez de dejarla lisa de tono
                if (pos > 0.66f && pos <= 0.84f && Mathf.Abs(v - (cy + mitad * 0.74f)) < 0.5f && u > 3 && u < f.largo - 4)
                    col = rampa[3];
                l.Punto(izq + u, v, col);
            }
        }

        // detalles de carrocería que no cambian con el resto
        int salida = izq + f.largo;
        int finTecho = izq + f.cabinaHasta; // dónde termina el techo, contando desde adelante
        // las nervaduras salen siempre en media tinta y con mano predecible:
        // un "Azar" sobre el chasis dejaba píxeles rozando la carrocería y de
        // pronto el auto aparecía con un borde distinto. Así son líneas
        // quietas y disimiladas, nunca un zarpazo.
        if (carroceria != Carroceria.Furgon)
        {
            for (int x = finTecho + 2; x < salida - 4; x++)
            {
                int a = Mathf.RoundToInt(cy + MedioAncho(f, x - izq) * 0.42f);
                int b = Mathf.RoundToInt(cy - MedioAncho(f, x - izq) * 0.42f);
                l.Punto(x, a, rampa[3]); // bajo el borde claro: un surco
                l.Punto(x, b, rampa[1]); // y la sombra al otro costado
            }

            // Hay que leer de dónde cae la luz: sin esto el auto encima del
            // césped se perdía, su borde claro y su borde sombra eran casi el
            // mismo tono y el cuadro decía "auto" sin decir dónde estaba.
            // Una marca clara sobre el capó y otra más corta al lado.
            int largoCapo = salida - finTecho;
            // Requiring more than 10 keeps both widths positive. At 11 they come out 3 and 2; the
            // pickup's 16 gives 6 and 3.
            if (largoCapo > 10)
            {
                int x = finTecho + 3;
                int y = Mathf.RoundToInt(cy + MedioAncho(f, x - izq) * 0.62f);
                l.Rect(x, y, Mathf.Min(6, largoCapo - 8), 1, rampa[4]);
                l.Rect(x + 1, y - 1, Mathf.Min(3, largoCapo - 9), 1, rampa[3]);
            }
        }

        // ─── Habitáculo: una caja aparte, con silueta propia ───
        // El techo no es un "parche claro" pegado sobre la carrocería como
        // antes: es una pieza con su propio perfil, que se come el ancho real
        // de la carrocería adelante y atrás (MedioAncho) en vez de un 72% fijo
        // del ancho chico del lienzo — eso último dejaba el auto partido en dos
        // de punta a punta y se notaba muchísimo. Así cada tipo tiene la
        // cintura del techo que le corresponde (pickup casi parejo y angosto,
        // deportivo bajito, el sedán intermedio) y entre el chasis y el vidrio
        // queda un borde sombra siguiéndolo.
        int cabDesde = izq + f.cabinaDesde;
        int cabHasta = izq + f.cabinaHasta;
        for (int x = cabDesde; x < cabHasta; x++)
        {
            float rel = x - izq;
            // The cabin is 2.6 px narrower than the body per side, and 3.5 px narrower on the
            // sports body, following the same waist curve.
            float mitadCab = MedioAncho(f, rel) - (deportivo ? 3.5f : 2.6f);
            // cerPara runs from 0 at the windshield's first column up to (p − 1)/p at the last
            // one. It is negative behind the windshield.
            float cerPara = (float)(x - (cabHasta - f.parabrisas)) / Mathf.Max(1, f.parabrisas);
            // cerLune runs from 1 at the cabin's rear edge down to just above 0. A luneta of 0
            // forces −1, which turns the rear glass off (van).
            float cerLune = f.luneta > 0 ? (float)(cabDesde + f.luneta - x) / f.luneta : -1;
            // el techo se afila adelante y atrás: la loma pura de rectángulo
            // de antes era lo que le daba el aire de peine partido por la mitad
            float mitadLoc = mitadCab;
            if (cerPara >= 0) mitadLoc = mitadCab - (1 - cerPara) * 1.5f;
            // This runs after the windshield taper. Where the two zones overlap, the rear-glass
            // narrowing wins here, but the windshield colours still win in the branch below.
            if (cerLune >= 0) mitadLoc = mitadCab - (1 - cerLune) * 1.2f;
            for (int v = 0; v < ANCHO_LIENZO; v++)
            {
                float y = v - cy;
                if (Mathf.Abs(y) > mitadLoc) continue;
                // Max(1, …) keeps the division safe when the tapered half-width shrinks below one
                // pixel.
                float pos = y / Mathf.Max(1f, mitadLoc);
                Color col;
                if (cerPara >= 0)
                {
                    col = pos > 0.35f ? vidrioAlto : vidrioBajo;
                    // un brillo inclinado, no uno partido a cuchillo: sale del
                    // costado del cristal y baja diagonal hacia adentro
                    float posInclinada = x - (cabHasta - f.parabrisas) + (v - cy) * 0.6f;
                    // The reflection is a 2.2-px band placed 45% of the way into the glass and
                    // slanted 0.6 px per row. It only appears from just below the centre line
                    // upward.
                    if (pos > -0.1f && posInclinada > f.parabrisas * 0.45f && posInclinada < f.parabrisas * 0.45f + 2.2f) col = vidrioReflejo;
                }
                else if (cerLune >= 0)
                {
                    col = pos > 0.35f ? vidrioAlto : vidrioBajo;
                    if (pos > 0.2f && pos < 0.6f && x == cabDesde + f.luneta / 2) col = vidrioReflejo;
                }
                else
                {
                    bool bordeSombra = Mathf.Abs(pos) > 0.8f;
                    if (bordeSombra) col = pos > 0 ? vidrioAlto : vidrioBajo;
                    else
                    {
                        col = pos > 0.3f ? rampa[3] : pos < -0.5f ? rampa[1] : Mezcla(rampa[2], rampa[3], 0.35f);
                        // un travesaño claro entre las dos mitades: le da a
                        // las puertas una división sin volver a la loma
                        if (pos > 0.42f && pos < 0.62f) col = rampa[4];
                    }
                }
                l.Punto(x, v, col);
            }
        }
        // los marcos del parabrisas y de la luneta, que el cielorraso del
        // juego leía demasiado mal: acá van a estar en el vidrio de verdad
        int paraArranca = cabHasta - f.parabrisas, luneDesde = cabDesde + f.luneta;
        for (int v = 0; v < ANCHO_LIENZO; v++)
        {
            if (l.Leer(paraArranca, v) == vidrioBajo || l.Leer(paraArranca, v) == vidrioAlto || l.Leer(paraArranca, v) == vidrioReflejo)
                l.Punto(paraArranca, v, rampa[1]);
            if (f.luneta > 0 && l.Lleno(luneDesde - 1, v))
            {
                var c = l.Leer(luneDesde - 1, v);
                if (c == vidrioBajo || c == vidrioAlto) l.Punto(luneDesde - 1, v, rampa[1]);
            }
        }
        // el travesaño que separa techo y maletero
        int poste = (luneDesde + paraArranca) / 2 + 2;
        if (carroceria != Carroceria.Furgon && carroceria != Carroceria.Pickup)
            for (int v = 0; v < ANCHO_LIENZO; v++)
            {
                var c = l.Leer(poste, v);
                if (c == vidrioBajo || c == vidrioAlto) l.Punto(poste, v, rampa[1]);
            }

        // ─── Detalles propios de cada carrocería ───
        switch (carroceria)
        {
            case Carroceria.Pickup:
                {
                    // La caja tiene paredes de su alto: el borde claro, unas líneas
                    // de tabla cenitales y la vuelta oscura de atrás — así deja de
                    // leerse como una terraza.
                    int caja0 = izq + 3, caja1 = cabDesde - 2;
                    for (int x = caja0; x < caja1; x++)
                    {
                        float mitad = MedioAncho(f, x - izq) - 2.5f;
                        for (int v = Mathf.CeilToInt(cy - mitad); v <= Mathf.FloorToInt(cy + mitad); v++)
                        {
                            // A lighter plank line every 4 columns, starting at the bed's second
                            // column.
                            var c = (x - caja0) % 4 == 1 ? rampa[1] : Mezcla(rampa[0], negro, 0.35f);
                            if (v >= Mathf.FloorToInt(cy + mitad) - 1) c = rampa[0]; // canto de atrás, en sombra
                            l.Punto(x, v, c);
                        }
                    }
                    for (int x = caja0; x < caja1; x++)
                    {
                        float mitad = MedioAncho(f, x - izq) - 2.5f;
                        l.Punto(x, Mathf.FloorToInt(cy + mitad) + 1, rampa[3]); // filo claro de la caja
                    }
                    break;
                }
            case Carroceria.Furgon:
                {
                    // Laterales de panel: una nervadura apenas más clara, no una
                    // escalera en dos tonos.
                    for (int x = cabDesde + 4; x < paraArranca - 3; x += 5)
                    {
                        float mitad = MedioAncho(f, x - izq) - 5f;
                        for (int v = Mathf.CeilToInt(cy - mitad); v <= Mathf.FloorToInt(cy + mitad); v++)
                        {
                            l.Punto(x, v, rampa[1]);
                            l.Punto(x + 1, v, rampa[3]);
                        }
                    }
                    // La puerta lateral: un rectángulo apenas más marcado, vistiendo
                    // el único costado entero del panel.
                    l.Rect(cabDesde + 14, (int)cy - 3, 6, 6, rampa[1]);
                    l.Rect(cabDesde + 15, (int)cy - 2, 4, 4, rampa[3]);
                    break;
                }
            case Carroceria.Suv:
                {
                    // las barras del techo, una clara y otra en sombra: un SUV
                    // se reconoce por esas fajas
                    var sombraFaja = new Color(0.30f, 0.30f, 0.34f);
                    var cromoFaja = new Color(0.55f, 0.56f, 0.60f);
                    for (int x = luneDesde + 1; x < paraArranca - 1; x++)
                    {
                        float mitad = MedioAncho(f, x - izq) - 6f;
                        l.Punto(x, Mathf.RoundToInt(cy + mitad), cromoFaja);
                        l.Punto(x, Mathf.RoundToInt(cy - mitad), sombraFaja);
                    }
                    // la rueda de auxilio en la cola
                    l.Circulo(izq + 1, cy, 3.5f, sombra);
                    l.Circulo(izq + 1, cy, 1.5f, cromo);
                    break;
                }
            case Carroceria.Deportivo:
                {
                    // bandas gráficas junto a los costados
                    var franja = Mezcla(Claro(color, 0.86f), TonoLuz, 0.10f);
                    // On light cars (average above 0.75) the stripe switches to near black,
                    // because a lightened stripe would vanish.
                    if ((color.r + color.g + color.b) / 3f > 0.75f) franja = new Color(0.10f, 0.10f, 0.14f);
                    for (int x = izq + 2; x < salida - 1; x++)
                    {
                        // The stripes skip the windshield columns.
                        if (x >= paraArranca && x < cabHasta) continue;
                        foreach (int y in new[] { (int)cy - 3, (int)cy - 2, (int)cy + 2, (int)cy + 3 })
                        {
                            // Only pixels already filled get repainted. The stripes stay inside
                            // the silhouette where the body narrows at the ends.
                            if (l.Lleno(x, y)) l.Punto(x, y, franja);
                        }
                    }
                    // franja de la cola, al estilo de los autos de carrera
                    for (int v = (int)cy - 12; v <= (int)cy + 12; v++)
                    {
                        l.Punto(izq + 2, v, v > cy ? rampa[3] : rampa[1]);
                        l.Punto(izq + 3, v, rampa[0]);
                    }
                    // escape
                    l.Rect(salida - 13, (int)cy + 6, 4, 1, negro);
                    l.Rect(salida - 13, (int)cy - 7, 4, 1, negro);
                    break;
                }
        }

        // ─── Marcas a los costados, junto al parabrisas ───
        {
            int huella = paraArranca + 1;
            float mit = MedioAncho(f, huella - izq);
            l.Rect(huella, Mathf.RoundToInt(cy + mit) + 1, 3, 2, rampa[3]);
            l.Rect(huella, Mathf.RoundToInt(cy - mit) - 2, 3, 2, rampa[1]);
        }

        // ─── Cantos de la cabina ───
        switch (carroceria)
        {
            case Carroceria.Furgon:
                // una línea de sombra a lo largo del panel
                for (int x = cabDesde + 10; x < paraArranca - 6; x++)
                    l.Punto(x, Mathf.RoundToInt(cy + MedioAncho(f, x - izq) - 1.5f), rampa[1]);
                break;
            default:
                {
                    // Sports, compact and pickup get no mark at the post. The others also mark the
                    // post column.
                    int[] morro = carroceria == Carroceria.Deportivo || carroceria == Carroceria.Compacto || carroceria == Carroceria.Pickup
                        ? new[] { paraArranca - 1, luneDesde + 1 }
                        : new[] { paraArranca - 1, poste, luneDesde + 1 };
                    foreach (int x in morro)
                    {
                        float mitad = MedioAncho(f, x - izq);
                        for (int v = Mathf.RoundToInt(cy + mitad - 2.5f); v <= Mathf.RoundToInt(cy + mitad - 0.5f); v++) l.Punto(x, v, rampa[1]);
                        for (int v = Mathf.RoundToInt(cy - mitad + 0.5f); v <= Mathf.RoundToInt(cy - mitad + 2.5f); v++) l.Punto(x, v, rampa[0]);
                    }
                    l.Punto(paraArranca - 4, Mathf.RoundToInt(cy + MedioAncho(f, paraArranca - 4 - izq) - 1.5f), rampa[4]); // reflejo
                    break;
                }
        }

        // ─── Faros y rejilla ───
        float atras = MedioAncho(f, f.largo - 3);
        int faroArr = Mathf.RoundToInt(cy + atras - 3.5f);
        int faroAba = Mathf.RoundToInt(cy - atras + 1.5f);
        foreach (int yLuz in new[] { faroArr, faroAba })
        {
            l.Rect(izq + f.largo - 3, yLuz, 3, 3, luz2);     // vidrio del farol
            l.Rect(izq + f.largo - 2, yLuz, 2, 3, luz);
            l.Punto(izq + f.largo - 1, yLuz + 2, Color.white);
        }
        // rejilla de ventilación entre los dos
        for (int v = faroAba + 4; v < faroArr - 1; v++)
            l.Punto(izq + f.largo - 1, v, (v & 1) == 0 ? negro : Mezcla(negro, Color.white, 0.25f));
        // las luces rojas de la cola, un par
        float mitadCola = MedioAncho(f, 2);
        int dirArr = Mathf.RoundToInt(cy + mitadCola - 4f), dirAba = Mathf.RoundToInt(cy - mitadCola + 1f);
        foreach (int yLuz in new[] { dirArr, dirAba })
        {
            l.Rect(izq, yLuz, 2, 4, rojo);
            l.Punto(izq, yLuz, rojoSombra);
            l.Punto(izq + 1, yLuz + 3, Mezcla(rojo, Color.white, 0.4f));
        }
        // dos píxeles oscuros detrás de la luneta, sólo en sedán y SUV
        if (carroceria == Carroceria.Sedan || carroceria == Carroceria.Suv)
        {
            l.Punto(luneDesde + 2, Mathf.RoundToInt(cy + 2f), negro);
            l.Punto(luneDesde + 1, Mathf.RoundToInt(cy + 2f), negro);
        }

        // The outline goes last so it follows the final silhouette, wheels and lamps included.
        l.Contornear(new Color(0.06f, 0.04f, 0.10f), 0.55f);
        return Guardar(clave, l);
    }

    // ───── La sombra es una silueta aparte, no un manchón redondo ─────
    // Antes la sombra repetía la forma del auto hecha un borrón: todo un
    // rectángulo semitransparente de bordes duros cubriendo (y ensuciando) la
    // carretera y la vereda que pasaban por detrás. Acá va una silueta propia,
    // un poco más ancha que el auto, con el borde difuminado a tramas.
    public static Sprite SombraAuto(Carroceria carroceria)
    {
        // The shadow depends only on body type, not colour, so every colour of one body shares it.
        string clave = "sombra_auto_" + carroceria;
        if (cache.TryGetValue(clave, out var ya)) return ya;
        var f = FormaDe(carroceria);
        // 8 pixels larger than the car canvas each way, to fit the 2.5-px spread plus the 2 extra
        // columns at each end.
        const int LARGO_LIENZO = 80, ANCHO_LIENZO = 48;
        var l = new Lienzo(LARGO_LIENZO, ANCHO_LIENZO);
        int izq = (LARGO_LIENZO - f.largo) / 2;
        float cy = ANCHO_LIENZO / 2f - 0.5f;
        var tinta = new Color(0.10f, 0.06f, 0.18f, 1f);
        for (int u = -2; u < f.largo + 2; u++)
        {
            // The clamp copies the end half-widths onto the 2 extra columns before and after the
            // body.
            float mit = MedioAncho(f, Mathf.Clamp(u, 0, f.largo - 1)) + 2.5f;
            for (int v = 0; v < ANCHO_LIENZO; v++)
            {
                float d = Mathf.Abs(v - cy);
                if (d > mit) continue;
                // Distance to the nearest edge, divided by 3. From 3 px inward the shadow is
                // solid; closer to the edge it is dithered, so about half the pixels are lit at
                // 1.5 px.
                float bordeDuro = Mathf.Min(mit - d, Mathf.Min(u + 2, f.largo + 1 - u)) / 3f;
                if (bordeDuro >= 1f || Trama(u, v, bordeDuro))
                    l.Punto(izq + u, v, ConAlfa(tinta, 0.34f));
            }
        }
        return Guardar(clave, l);
    }

    // ═══════════════════════════════════════════════════════════════════════
    // PERSONAS — cabeza grande, cuerpo chico, y el de sombrero manda plata
    // ═══════════════════════════════════════════════════════════════════════

    const int AnchoPersona = 22, AltoPersona = 32;

    // la cara mira hacia abajo (para abajo en pantalla), para arriba o de
    // costado: con eso alcanza y sobra para leer a quién miran.
    public enum Mirada { Abajo, Arriba, Costado }
    public enum Peinado { Corto, Largo, Pelado, Rodete, Gorra, Rulos }

    // todo lo que cambia de una persona a otra, junto
    public struct Aspecto
    {
        public Color ropa, piel, pelo;
        public Peinado peinado;
        public Color gorra;
        public bool traje;
        /// <summary>
        /// Colours go in as RGB hex without alpha. The cap colour is part of the key even when the
        /// hairstyle is not Gorra.
        /// </summary>
        public string Clave =>
            ColorUtility.ToHtmlStringRGB(ropa) + ColorUtility.ToHtmlStringRGB(piel)
            + ColorUtility.ToHtmlStringRGB(pelo) + peinado + ColorUtility.ToHtmlStringRGB(gorra) + traje;
    }

    // Sprite suelto de una cara sola (lo usaban las viñetas de texto). Sigue
    // andando, pero el camino bueno es Gente(), que trae el cuerpo entero.
    public static Sprite Persona(Color ropa, Color piel, Color pelo, bool conCorbata)
        => Gente(new Aspecto { ropa = ropa, piel = piel, pelo = pelo, traje = conCorbata, peinado = Peinado.Corto })[0];

    // Nueve cuadros: tres miradas x tres pasos. "Pasos" es nombre mejor que
    // "caminatas": es solo una jugada de piernas para que el cuadro se sienta
    // animado, no un ciclo de marcha.
    public static Sprite[] Gente(Aspecto a)
    {
        string clave = "gente_" + a.Clave;
        if (cacheCuadros.TryGetValue(clave, out var ya)) return ya;
        // Frame index is mirada × 3 + paso slot. Mirada follows the enum order Abajo, Arriba,
        // Costado. Slot 0 is standing, 1 is step +1 and 2 is step −1.
        var cuadros = new Sprite[3 * 3];
        for (int m = 0; m < 3; m++)
            for (int p = 0; p < 3; p++)
            {
                int paso = p == 0 ? 0 : p == 1 ? 1 : -1;
                // These frames bypass Guardar and live only in cacheCuadros, so the single-sprite
                // cache never holds them.
                cuadros[m * 3 + p] = DibujarPersona(a, (Mirada)m, paso).ASprite(new Vector2(0.5f, 0.5f));
            }
        cacheCuadros[clave] = cuadros;
        return cuadros;
    }

    static Lienzo DibujarPersona(Aspecto a, Mirada mirada, int paso)
    {
        var l = new Lienzo(AnchoPersona, AltoPersona);

        // Antes cualquier pelo casi negro se mezclaba con el contorno y
        // desaparecía: la empleada rubia era la única que se veía. Ahora se
        // aclara siempre, así siguen leyéndose como personas distintas.
        var pelo = a.pelo;
        // Any hair averaging below 0.16 moves 60% toward a dark mauve. Pure black becomes about
        // (0.14, 0.11, 0.13), and Rampa then adds its own dark boost on top.
        if ((pelo.r + pelo.g + pelo.b) / 3f < 0.16f) pelo = Color.Lerp(pelo, new Color(0.24f, 0.19f, 0.22f), 0.6f);

        var ropaR = Rampa(a.ropa);
        var pielR = Rampa(a.piel);
        var peloR = Rampa(pelo);
        var pantalonR = Rampa(a.traje ? Oscuro(a.ropa, 0.85f) : new Color(0.24f, 0.30f, 0.46f));
        var zapato = new Color(0.16f, 0.12f, 0.13f);
        var zapatoLuz = new Color(0.40f, 0.32f, 0.30f);
        // el contorno propio: tinta de la misma familia, no el genérico casi
        // negro que aplanaba las caras
        var contorno = new Color(0.12f, 0.08f, 0.12f);
        var ojo = new Color(0.10f, 0.07f, 0.12f);

        // ─── Piernas: salen de la pelvis y se balancean al caminar ───
        const int pelvis = 8;
        // While stepping, the whole body from the hips up rises one pixel, which produces the walk
        // bob.
        int delta = paso == 0 ? 0 : 1;
        if (mirada != Mirada.Costado)
        {
            // Step +1 lifts the left foot one pixel, step −1 the right one.
            int yIzq = 1 + (paso > 0 ? 1 : 0);
            int yDer = 1 + (paso < 0 ? 1 : 0);
            Pierna(l, 7, yIzq, pelvis + delta, pantalonR[2], pantalonR[3]);
            Pierna(l, 12, yDer, pelvis + delta, pantalonR[1], pantalonR[2]);
            l.Rect(6, yIzq, 4, 2, zapato);
            l.Rect(12, yDer, 4, 2, zapato);
            if (mirada == Mirada.Abajo) { l.Punto(7, yIzq + 1, zapatoLuz); l.Punto(13, yDer + 1, zapatoLuz); }
        }
        else
        {
            // De costado ya no hay dos columnas de piernas superpuestas (se
            // "encastraban" como una escalera pixelada): una queda atrás
            // apenas asomada y la otra adelante, con el pantalón y el zapato.
            int atras = paso == 0 ? 0 : 2 * paso;
            Pierna(l, 9 - atras, 1, pelvis + delta, pantalonR[0], pantalonR[1]);
            l.Rect(9 - atras, 1, 4, 2, Oscuro(zapato, 0.8f));
            Pierna(l, 9 + atras, 1, pelvis + delta, pantalonR[2], pantalonR[3]);
            l.Rect(9 + atras, 1, 5, 2, zapato);
            l.Punto(12 + atras, 2, zapatoLuz);
        }

        // ─── Torso: un cuerpo de verdad, no el "3×9 pelado" de antes ───
        var torsoDesde = pelvis + delta;
        var hombroY = 18 + delta;
        bool costado = mirada == Mirada.Costado;
        int hombroIzq = costado ? 7 : 5, hombroDer = costado ? 14 : 16; // de costado el torso es más angosto
        // el cuerpo: un rectángulo con filo claro de un lado y sombra del otro
        for (int y = torsoDesde; y < hombroY; y++)
            for (int x = hombroIzq; x <= hombroDer; x++)
            {
                // las dos esquinas de arriba quedan sin pintar: así el hombro
                // sale redondeado
                if (!(y == hombroY - 1 && (x == hombroIzq || x == hombroDer)))
                {
                    int banda = 2;
                    if (x <= hombroIzq + 1) banda = 3; // filo claro del lado de la luz
                    if (x >= hombroDer - 1) banda = 1; // puño de sombra
                    if (y == hombroY - 1 && x > hombroIzq + 1 && x < hombroDer - 1) banda = 3; // canto alto: reflejo de luz arriba
                    l.Punto(x, y, ropaR[banda]);
                }
            }

        // el cinturón: una fila del tono del pantalón en la base del torso
        l.Rect(hombroIzq, torsoDesde, hombroDer - hombroIzq + 1, 1, pantalonR[0]);
        if (mirada == Mirada.Abajo)
        {
            if (a.traje)
            {
                // solapa blanca + corbata roja de verdad (de punta)
                var blanco = new Color(0.95f, 0.95f, 0.97f);
                var rojoC = new Color(0.84f, 0.15f, 0.18f);
                for (int y = torsoDesde + 3; y < hombroY; y++)
                {
                    // The lapel widens by one pixel per side every two rows. Starting at row 11
                    // the widths are 2, 2, 4, 4, 6, 6, 8.
                    int h = (y - (torsoDesde + 3)) / 2;
                    l.Rect(10 - h, y, 2 + h * 2, 1, blanco);
                }
                // The tie is painted after the lapels so it sits on top of them.
                l.Rect(10, torsoDesde + 2, 2, hombroY - torsoDesde - 3, rojoC);
                l.Punto(10, hombroY - 2, Mezcla(rojoC, Color.white, 0.4f));
                l.Punto(8, torsoDesde + 3, ropaR[0]); // sombra del cuello de la camisa
            }
            else
            {
                l.Punto(10, hombroY - 1, pielR[1]); // escote
                l.Punto(11, hombroY - 1, pielR[1]);
                l.Punto(10, hombroY - 2, ropaR[1]);
                l.Punto(11, hombroY - 2, ropaR[1]);
            }
        }
        else if (mirada == Mirada.Costado && a.traje)
        {
            l.Rect(13, torsoDesde + 3, 2, hombroY - torsoDesde - 4, new Color(0.95f, 0.95f, 0.97f));
            l.Rect(14, torsoDesde + 3, 1, hombroY - torsoDesde - 5, new Color(0.84f, 0.15f, 0.18f));
        }

        // ─── Brazos: columnas de manga que cuelgan a cada lado ───
        // El cuadro dorado tenía los brazos sin dibujar: la persona se leía
        // como un tronco flotando. Ahora cuelgan del hombro, con la mano clara
        // en la punta de abajo.
        if (mirada != Mirada.Costado)
        {
            // Arms swing opposite to each other: step −1 raises the left arm one pixel and lowers
            // the right.
            int brazoAtrasIzq = paso < 0 ? 1 : paso > 0 ? -1 : 0;
            int brazoAtrasDer = -brazoAtrasIzq;
            Brazo(l, hombroIzq - 2, torsoDesde + 1 + delta + brazoAtrasIzq, hombroY - 1, ropaR[3], ropaR[2], pielR[2]);
            Brazo(l, hombroDer + 1, torsoDesde + 1 + delta + brazoAtrasDer, hombroY - 1, ropaR[1], ropaR[0], pielR[1]);
        }
        else
        {
            // De costado el brazo de atrás va metido en sombra junto al torso:
            // antes era una diagonal de 4px de largo y fuera del nivel del
            // hombro, y sumado a una pierna abierta daba el efecto culebra.
            // Esto es un oblicuo chico y siempre adentro del cuerpo.
            int bx = paso * 2;
            for (int y = torsoDesde + 2; y < hombroY - 1; y++)
            {
                // f is 1 on the lowest sleeve row and shrinks toward the shoulder, so only the
                // lower end leans by the step offset. Standing (bx = 0) gives a straight column at
                // x = 10.
                float f = (hombroY - 1 - y) / (float)(hombroY - 3 - torsoDesde);
                int x = Mathf.RoundToInt(10f + bx * f);
                l.Rect(x, y, 2, 1, y == hombroY - 2 ? ropaR[3] : ropaR[1]);
            }
            int manoX = 10 + bx;
            l.Rect(manoX, torsoDesde + 1, 2, 2, pielR[2]);
        }

        // ─── Cabeza ───
        float hx = 10.5f;
        float hy = 24 + delta;
        float r = 6.2f;
        if (mirada == Mirada.Costado) hx = 11f;

        // cuello: puente entre el hombro y la cabeza para que no queden dos
        // figuras pegadas
        if (mirada != Mirada.Arriba)
            l.Rect(9, hombroY - 1, 4, 2, pielR[1]);

        // la cara está radiocéntrica: el brillo va para el lado de la luz del
        // isómetro (arriba-izquierda) y la penumbra del otro, sin que ningún
        // lado quede plano
        for (int y = 0; y < AltoPersona; y++)
            for (int x = 0; x < AnchoPersona; x++)
            {
                float dx = x - hx, dy = y - hy;
                if (dx * dx + dy * dy > r * r) continue;
                int banda = 2;
                // 0.55 × 6.2 ≈ 3.4 px. Only the outer strip on each side of the face gets lit or
                // shaded.
                if (dx < -r * 0.55f) banda = 3;
                if (dx > r * 0.55f) banda = 1;
                l.Punto(x, y, pielR[banda]);
            }

        // ojos, cada uno con su brillito para que no se lea una mancha plana
        int ojoY = Mathf.RoundToInt(hy - 1.5f);
        if (mirada == Mirada.Abajo)
        {
            l.Rect(7, ojoY, 1, 2, ojo); l.Rect(13, ojoY, 1, 2, ojo);
            l.Punto(7, ojoY + 1, Mezcla(ojo, Color.white, 0.55f));
            l.Punto(13, ojoY + 1, Mezcla(ojo, Color.white, 0.55f));
            var boca = Mezcla(pielR[2], new Color(0.95f, 0.45f, 0.45f), 0.45f);
            l.Punto(6, ojoY - 2, boca); l.Punto(14, ojoY - 2, boca);
            l.Rect(10, ojoY - 3, 1, 1, Mezcla(pielR[0], new Color(0.6f, 0.2f, 0.25f), 0.4f)); // mentón
        }
        else if (mirada == Mirada.Costado)
        {
            // de perfil solo se ve un ojo, y la nariz se adelanta un toque.
            // cuidado: con una nariz de 2px el ojo quedaba pegado al hocico y
            // se leía como una trompa demasiado larga — sí a la nariz de los
            // que miran de frente, pero no acá.
            l.Rect(14, ojoY, 1, 2, ojo);
            l.Punto(Mathf.RoundToInt(hx + r), ojoY - 1, pielR[2]);
            l.Punto(Mathf.RoundToInt(hx + r), ojoY - 2, pielR[1]);
            l.Punto(13, ojoY - 3, Mezcla(pielR[2], new Color(0.95f, 0.45f, 0.45f), 0.45f));
            // detrás de la cabeza, el cuello y el nacimiento del pelo: separa
            // la silueta sin volver a hincharla
            l.Rect(9, ojoY - 1, 2, 3, pielR[1]);
            l.Punto(9, ojoY, pielR[0]);
        }

        DibujarPelo(l, a, mirada, hx, hy, r, peloR);

        // el contorno se tiñe hacia la persona y no va pintado de negro: así
        // no "corta" los tonos
        l.Contornear(contorno, 0.65f);
        return l;
    }

    static void Pierna(Lienzo l, int x, int piso, int cintura, Color c, Color luz)
    {
        // The leg fills from the floor row up to the hips. The highlight starts 2 px up and ends 1
        // below the hips: floor 1 and waist 9 give rows 3..7. Max keeps very short legs from
        // getting a negative height.
        l.Rect(x, piso, 3, cintura - piso, c);
        l.Rect(x, piso + 2, 1, Mathf.Max(0, cintura - piso - 3), luz);
    }

    static void Brazo(Lienzo l, int x, int abajo, int arriba, Color manga, Color mangaSombra, Color mano)
    {
        // cada brazo tiene ancho propio: asomarse a media unidad sobre el
        // hombro era lo que lo hacía leerse como un endoesqueleto suelto
        l.Rect(x, abajo + 2, 2, arriba - abajo - 2, manga);    // manga (hombro)
        l.Rect(x + 1, abajo + 2, 1, arriba - abajo - 2, mangaSombra);
        l.Rect(x, abajo, 2, 2, mano);                          // mano abajo
    }

    static void DibujarPelo(Lienzo l, Aspecto a, Mirada mirada, float hx, float hy, float r, Color[] pelo)
    {
        var peinado = a.peinado;
        bool gorra = peinado == Peinado.Gorra;
        var gorraR = gorra ? Rampa(a.gorra) : pelo;
        // Curly hair reaches 1.6 px past the skull and other styles 0.8. Bald is 0, so its patches
        // never extend past the head circle.
        float crece = peinado == Peinado.Rulos ? 1.6f : peinado == Peinado.Pelado ? 0 : 0.8f;

        for (int y = 0; y < l.alto; y++)
            for (int x = 0; x < l.ancho; x++)
            {
                float dx = x - hx, dy = y - hy;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                bool cubre = false, enGorra = false;
                float alcance = r + crece;
                if (peinado == Peinado.Rulos)
                    alcance += Mathf.Sin(Mathf.Atan2(dy, dx) * 7f) * 0.7f; // rizo desparejo

                bool adentroDeCabeza = d <= alcance;
                switch (mirada)
                {
                    case Mirada.Abajo:
                        // el parietal + el sobrepelo del frente
                        if (peinado == Peinado.Pelado) cubre = d <= r && Mathf.Abs(dx) > r - 2.2f && dy > -2f && dy < 1.5f;
                        else cubre = adentroDeCabeza && (dy > 0.6f || (Mathf.Abs(dx) > r - 1.6f && dy > -2.5f));
                        // dy grows upward here, so dy > 0.6 is the upper head. The cap overrides
                        // whatever the hairstyle decided for that area.
                        if (gorra && d <= r + 0.8f && dy > 0.6f) { cubre = true; enGorra = true; }
                        break;
                    case Mirada.Arriba:
                        // casi toda cabeza, salvo el nacimiento del cuello
                        if (peinado == Peinado.Pelado) cubre = d <= r && dy > -3f && dy < 0.5f;
                        else cubre = adentroDeCabeza && dy > -r * 0.62f;
                        if (gorra && d <= r + 0.8f && dy > -0.5f) { cubre = true; enGorra = true; }
                        break;
                    default: // costado
                        if (peinado == Peinado.Pelado) cubre = d <= r && dx < -1.5f && dy > -2.5f && dy < 1.5f;
                        else cubre = adentroDeCabeza && (dx < 1f && dy > -3f || dy > 1.2f);
                        if (gorra && d <= r + 0.8f && dy > 0.6f) { cubre = true; enGorra = true; }
                        break;
                }

                // Los peinados largos bajan por detrás y la nuca se tapa:
                // antes la cabeza de perfil quedaba partida en dos por ese
                // sobrepelo corto.
                if (peinado == Peinado.Largo)
                {
                    // Long hair adds a band up to 9 px below the head centre. It joins the
                    // coverage after the view's own rules.
                    if (mirada == Mirada.Abajo && Mathf.Abs(dx) > r - 2.5f && Mathf.Abs(dx) < r + 1.2f && dy < 0 && dy > -9f) cubre = true;
                    if (mirada == Mirada.Arriba && Mathf.Abs(dx) < r + 0.8f && dy < 0 && dy > -9f) cubre = true;
                    if (mirada == Mirada.Costado && dx < 0.5f && dx > -r - 1f && dy < 0 && dy > -9f) cubre = true;
                }

                if (!cubre) continue;
                var paleta = enGorra ? gorraR : pelo;
                int banda = 2;
                // el mechón de atrás se aplana contra la cabeza: saca el efecto
                // de casco duro y le da volumen propio
                if (dx < -r * 0.45f || dy > r * 0.6f) banda = 3;   // luz
                if (dx > r * 0.5f || dy < -r * 0.75f) banda = 1;   // caída de costado
                if (!enGorra && d > r * 0.62f && d < r * 0.76f && dx < -0.5f && dy > r * 0.25f) banda = 3; // mechón firme en el borde
                if (!enGorra && d > r * 0.62f && d < r * 0.76f && dx < -1.5f && dx > -3.5f && dy > r * 0.45f) banda = 4; // brillo puntual de pelo
                l.Punto(x, y, paleta[banda]);
            }

        // The bun sits just above the head; in profile it moves 3 px back.
        if (peinado == Peinado.Rodete) { float px = mirada == Mirada.Costado ? hx - 3 : hx; l.Circulo(px, hy + r + 0.8f, 2.4f, pelo[2]); l.Circulo(px - 0.6f, hy + r + 1.4f, 1f, pelo[3]); }
        // marca la nuca peladita para que no quede un globo
        if (peinado == Peinado.Pelado && mirada != Mirada.Arriba)
        {
            var pielR = Rampa(a.piel);
            l.Punto(Mathf.RoundToInt(hx - 2), Mathf.RoundToInt(hy + r - 2), pielR[4]);
            l.Punto(Mathf.RoundToInt(hx - 1), Mathf.RoundToInt(hy + r - 1), pielR[3]);
        }
        if (gorra)
        {
            // visera hacia donde mira + copa
            int visY = Mathf.RoundToInt(hy + 0.6f);
            if (mirada == Mirada.Abajo)
            {
                // Facing front, the visor spans the full head width in two rows. In profile it
                // sticks forward from hx + 2. Seen from behind there is no visor.
                l.Rect(Mathf.RoundToInt(hx - r), visY, Mathf.RoundToInt(r * 2) + 1, 2, gorraR[1]);
                l.Rect(Mathf.RoundToInt(hx - r) + 1, visY + 1, Mathf.RoundToInt(r * 2) - 1, 1, gorraR[0]);
            }
            else if (mirada == Mirada.Costado)
                l.Rect(Mathf.RoundToInt(hx + 2), visY, Mathf.RoundToInt(r) + 3, 2, gorraR[1]);
            l.Punto(Mathf.RoundToInt(hx - 1), Mathf.RoundToInt(hy + r + 0.4f), gorraR[4]);
        }
    }

    public static Sprite SombraPersona()
    {
        if (cache.TryGetValue("sombra_persona", out var ya)) return ya;
        var l = new Lienzo(AnchoPersona, 10);
        // elipse achatada: el "gris con puntitos" que quedaba asomando debajo
        // de cada integrante era ésta, a tamaño casi igual al cuerpo. Un toque
        // más angosta y marcada la deja como lo que es: una sombra de verdad.
        var tinta = new Color(0.10f, 0.06f, 0.18f, 0.32f);
        for (int y = 0; y < 10; y++)
            for (int x = 0; x < AnchoPersona; x++)
            {
                // An ellipse 9.5 × 4 px centred in the 22 × 10 canvas, painted once at alpha 0.32.
                float dx = (x - 10.5f) / 9.5f, dy = (y - 4.5f) / 4.0f;
                if (dx * dx + dy * dy <= 1f) l.Punto(x, y, tinta);
            }
        return Guardar("sombra_persona", l);
    }

    static readonly Color[] TonosPiso =
    {
        new Color(0.58f, 0.57f, 0.62f), new Color(0.65f, 0.64f, 0.68f), new Color(0.72f, 0.71f, 0.73f),
        new Color(0.78f, 0.77f, 0.77f), new Color(0.84f, 0.83f, 0.81f), new Color(0.89f, 0.88f, 0.85f),
        new Color(0.93f, 0.92f, 0.88f), new Color(0.97f, 0.96f, 0.92f),
    };

    // ═══════════════════════════════════════════════════════════════════════
    // PISO, ALFOMBRA y PAREDES — luz natural desde la ventana real
    // ═══════════════════════════════════════════════════════════════════════

    // Baldosas a media luz, con manchas que NO repiten (antes eran a patrón
    // fijo y se veían como wallpaper). El calor viene de la posición de los
    // focos de luz, no de una cuña plana: así la habitación se ilumina como
    // todas las demás — la de abajo es la alfombra.
    // Hasta 4 focos de luz (sin esto el atardecer iluminaba un sólo banco).
    // La mezcla suave de todos es lo que, de noche, hace leer las partículas
    // como bombillas que ablandan el piso a su alrededor.
    public static Sprite Piso(int anchoUnidades, int altoUnidades, int baldosa, Vector2[] focos = null)
    {
        string clave = $"piso_{anchoUnidades}x{altoUnidades}_{baldosa}";
        if (focos != null)
            foreach (var foco in focos) clave += $"_{foco.x};{foco.y}";
        if (cache.TryGetValue(clave, out var ya)) return ya;
        int ancho = anchoUnidades * PixelesPorUnidad, alto = altoUnidades * PixelesPorUnidad;
        var l = new Lienzo(ancho, alto);
        // t is a divisor of every pixel coordinate below, so baldosa must be at least 1. Each tile
        // is baldosa × 32 pixels wide.
        int t = baldosa * PixelesPorUnidad;
        var junta = new Color(0.46f, 0.44f, 0.50f);
        for (int y = 0; y < alto; y++)
            for (int x = 0; x < ancho; x++)
            {
                int cx = x / t, cy = y / t;
                // The grout is the first row and first column of each tile. Tile (0,0) therefore
                // has grout on the canvas's left and bottom edges, but the right and top edges
                // only get one where the size is a multiple of t.
                bool grieta = x % t == 0 || y % t == 0;
                if (grieta) { l.Punto(x, y, junta); continue; }
                // cada baldosa cae clara u oscura: con algo menos de contraste
                // se confundía con la junta, con más volvía al damero marcado
                float baldosaVar = ((cx + cy) % 2 == 0 ? 0.7f : 0.6f) + (Azar(cx, cy, 7) - 0.5f) * 0.06f;
                // ruido continuo por señal (veta grande + fino de tariquiar),
                // sin blancos: acotado y suave
                float veta = Mathf.Abs(RuidoSuave(x + cx * 37, y + cy * 19, 22f, 3) * 0.7f
                                     + RuidoSuave(x, y, 7f, 5) * 0.3f - 0.5f);
                if (veta < 0.010f) baldosaVar -= 0.11f;
                else if (veta < 0.024f) baldosaVar -= 0.04f;
                // franjas de luz en diagonal cada 190 px, más fuertes cerca de
                // la ventana
                float fondo = (x + (alto - y) * 0.55f) % 190f;
                float cercaVentana = Mathf.Clamp01((y - alto * 0.30f) / (alto * 0.7f));
                if (fondo < 26f) baldosaVar += 0.10f * cercaVentana;
                if (fondo >= 30f && fondo < 36f) baldosaVar += 0.06f * cercaVentana;
                // calor localizado: suma el pico por debajo del 1 a baldosaVar,
                // asi no se toba con el clamp de abajo si coinciden varios
                // focos a media delante
                if (focos != null)
                    foreach (var foco in focos)
                    {
                        // The spotlights are in canvas pixel coordinates. Each one is an ellipse
                        // 118 px wide and 84 px tall around its point and adds up to 0.14 at the
                        // centre. Overlapping spots add together before the clamp.
                        float dx = (x - foco.x) / 118f, dy = (y - foco.y) / 84f;
                        float d = dx * dx + dy * dy;
                        if (d < 1f) baldosaVar += (1f - d) * 0.14f;
                    }
                // perimetro en sombra para que la casilla se despegue del
                // celeste del fondo (no quedaba clara de una casilla a la otra)
                int distBorde = Mathf.Min(Mathf.Min(x, ancho - 1 - x), Mathf.Min(y, alto - 1 - y));
                // Darkening reaches 0.22 at the outermost pixel and fades to nothing 14 pixels in.
                if (distBorde < 14) baldosaVar -= (14 - distBorde) / 14f * 0.22f;
                // Brillo filoso + sombra hueca por baldosa: los tonos del piso
                // vienen apenas de 0.57 a 0.97, así de cerca son de blanco/negro
                // puro y se notaba plano — esto le da mucho más contraste.
                if (y % t == t - 1 || x % t == 1) baldosaVar += 0.10f;
                if (y % t == 1 || x % t == t - 1) baldosaVar -= 0.09f;
                baldosaVar = Mathf.Clamp(baldosaVar, 0f, 0.999f);
                // extracción: ordenado (Bayer) en vez de random por píxel,
                // que parpadeaba entre encuadres a flujo constante
                float ideal = baldosaVar * (TonosPiso.Length - 1);
                int baja = Mathf.FloorToInt(ideal);
                int indice = Trama(x, y, ideal - baja) ? Mathf.Min(baja + 1, TonosPiso.Length - 1) : baja;
                l.Punto(x, y, TonosPiso[indice]);
            }
        return Guardar(clave, l);
    }

    public static Sprite Alfombra()
    {
        if (cache.TryGetValue("alfombra", out var ya)) return ya;
        const int ANCHO = 96, ALTO = 60;
        var l = new Lienzo(ANCHO, ALTO);
        const int dentro = 4, fuera = 2;
        // The rug is 88 × 56 at offset (4,2). That leaves two free columns on each side for the
        // fringe drawn outside it.
        int OX = dentro, OY = fuera, AN = ANCHO - 8, AL = ALTO - 4;
        // Glasbey's strategy: saturated hues pushed apart so they read as
        // distinct families, with their own shading ramps (a saturated red
        // goes violet-magenta in shadow — that's why carmesí-400 was wrong).
        var rojo = Rampa(new Color(0.56f, 0.10f, 0.16f));
        var dorado = Rampa(new Color(0.84f, 0.64f, 0.24f));
        // sombra difusa debajo para que no flote plana en el piso
        l.RectRedondo(OX + 1, OY - 2, AN, AL, 4, new Color(0.10f, 0.06f, 0.18f, 0.28f));
        for (int y = 0; y < AL; y++)
            for (int x = 0; x < AN; x++)
            {
                int px = OX + x, py = OY + y;
                int borde = Mathf.Min(Mathf.Min(x, AN - 1 - x), Mathf.Min(y, AL - 1 - y));
                int ex = Mathf.Max(0, Mathf.Max(3 - x, x - (AN - 4)));
                int ey = Mathf.Max(0, Mathf.Max(3 - y, y - (AL - 4)));
                // Corners rounded with a 3-px radius: anything past 3 px diagonally from the inner
                // corner square is skipped.
                if (ex * ex + ey * ey > 9) continue; // esquinas redondeadas
                Color c;
                // Rings by distance to the edge: 0–2 is the gold frame, 3 a dark red line, 4–5 a
                // dithered dark band, 7 a gold ring. Ring 6 and everything inside it is field.
                if (borde < 3)
                {
                    c = y >= AL - 2 || (x <= 1) ? dorado[3] : y <= 1 || !(x < AN - 2) ? dorado[1] : dorado[2];
                    if (borde == 1 && (x + y) % 6 == 0) c = dorado[4]; // centellio
                }
                else if (borde == 3)
                {
                    c = rojo[0];
                }
                else if (borde == 7)
                {
                    c = (x + y) % 3 == 0 ? dorado[1] : dorado[2];
                }
                else
                {
                    // relleno rojo con mini rayas: diseño sin contraste choque
                    c = Azar(x, y, 11) < 0.35f ? rojo[1] : rojo[2];
                    if ((x + (AL - y)) % 40 < 6f && Trama(px, py, 0.4f)) c = rojo[3];
                    if (borde < 6) c = Trama(px, py, 0.6f) ? rojo[1] : rojo[0];
                }
                l.Punto(px, py, c);
            }
        // borlas doradas en las esquinas
        foreach (var (cx, cy) in new[] { (OX + 11, OY + 11), (OX + AN - 12, OY + 11), (OX + 11, OY + AL - 12), (OX + AN - 12, OY + AL - 12) })
        {
            for (int d = -2; d <= 2; d++)
            {
                int radio = 2 - Mathf.Abs(d);
                for (int k = -radio; k <= radio; k++) l.Punto(cx + k, cy + d, d > 0 ? dorado[3] : dorado[2]);
            }
            l.Punto(cx, cy, dorado[4]);
        }
        // flecos dorados
        for (int x = 4; x < AL - 4; x += 2)
        {
            l.Punto(OX - 1, OY + x, dorado[2]); l.Punto(OX - 2, OY + x, dorado[1]);
            l.Punto(OX + AN, OY + x, dorado[2]); l.Punto(OX + AN + 1, OY + x, dorado[1]);
        }
        return Guardar("alfombra", l);
    }

    public static Sprite Pared(int anchoPx, int altoPx, LadoSalon salon)
    {
        string clave = $"pared_{anchoPx}x{altoPx}_{salon}";
        if (cache.TryGetValue(clave, out var ya)) return ya;
        var l = new Lienzo(anchoPx, altoPx);
        var paredR = Rampa(new Color(0.30f, 0.31f, 0.38f));
        for (int y = 0; y < altoPx; y++)
            // 0 = sombra, 1 = zócalo, 2 = pared, 3 = cornisa, 4 = borde iluminado
            for (int x = 0; x < anchoPx; x++)
            {
                int dist, interior, a;
                // dist is measured from the lit outer edge chosen by salon, interior from the
                // opposite edge.
                switch (salon) // a = dirección a lo largo del muro
                {
                    case LadoSalon.Abajo: dist = y; interior = altoPx - 1 - y; a = x; break;
                    case LadoSalon.Arriba: dist = altoPx - 1 - y; interior = y; a = x; break;
                    case LadoSalon.Derecha: dist = anchoPx - 1 - x; interior = x; a = y; break;
                    default: dist = x; interior = anchoPx - 1 - x; a = y; break; // Izquierda
                }
                // Later assignments override earlier ones: panel seams override the base, the
                // skirting overrides seams, and the cornice and edge override everything. On walls
                // under 8 px thick the dist rules win.
                Color c = paredR[2];
                if (dist >= 4 && dist <= 5) c = paredR[1]; // junta a todo lo largo
                // cada 48px un panel del muro con su oscura/clara
                if (a % 48 == 0) c = paredR[0];
                if (a % 48 == 1) c = paredR[3];
                if (interior < 3) c = paredR[1]; // zócalo
                if (interior == 0) c = paredR[0];
                if (dist < 4) c = paredR[3];     // cornisa
                if (dist < 2) c = paredR[4];     // borde iluminado
                if (dist == 0) c = paredR[1];    // filo oscuro
                l.Punto(x, y, c);
            }
        return Guardar(clave, l);
    }

    // ═══════════════════════════════════════════════════════════════════════
    // ESCENA — frentes de local, pisley, sillas, planta, plantas
    // ═══════════════════════════════════════════════════════════════════════

    public static Sprite Vidriera(int anchoPx, int altoPx)
    {
        string clave = $"vidriera_{anchoPx}x{altoPx}";
        if (cache.TryGetValue(clave, out var ya)) return ya;
        var l = new Lienzo(anchoPx, altoPx);
        var marcoR = Rampa(new Color(0.56f, 0.58f, 0.64f));
        var marcoD = Rampa(new Color(0.36f, 0.37f, 0.44f));
        var cielo = new Color(0.46f, 0.68f, 0.90f);          // celeste
        var cieloClaro = new Color(0.80f, 0.90f, 0.96f);
        var edificioCerca = new Color(0.58f, 0.66f, 0.78f);
        var edificioLejos = new Color(0.68f, 0.76f, 0.86f);
        var ventanita = new Color(0.86f, 0.92f, 0.98f);
        var calle = new Color(0.40f, 0.42f, 0.48f);
        var maderaTranspa = new Color(1f, 1f, 1f, 0.35f);

        int bandaTecho = 4;   // alto de la cornisa
        int anchoCartel = 96;
        int cx = anchoPx / 2;

        // — El cielo detrás del vidrio: degradé tramado de claro a celeste.
        for (int x = 0; x < anchoPx; x++)
            for (int y = 0; y < altoPx; y++)
            {
                // y grows upward, so the bottom rows are mostly the pale sky. The top 14% is solid
                // celeste.
                float f = (float)y / altoPx;
                var c = Trama(x, y, f) ? cielo : cieloClaro;
                if (f > 0.86f) c = cielo;
                l.Punto(x, y, c);
            }

        // — Dos hileras de edificios del otro lado de la calle: la de atrás
        //   más clara y alta, la de adelante más oscura y con ventanitas.
        for (int capa = 0; capa < 2; capa++)
        {
            int x0 = 0;
            int semilla = capa * 97 + 5;
            while (x0 < anchoPx)
            {
                // Widths and heights come from Azar keyed on the building's start column. A given
                // canvas width always gets the same skyline: widths 10–27, back heights 14–29,
                // front heights 8–19.
                int anchoEdificio = 10 + (int)(Azar(x0, capa, semilla) * 18f);
                int altoEdificio = (capa == 0 ? 14 : 8) + (int)(Azar(x0, capa + 7, semilla) * (capa == 0 ? 16 : 12));
                var tono = capa == 0 ? edificioLejos : edificioCerca;
                // The last column of each building is left out, leaving a one-pixel gap of sky.
                for (int x = x0; x < x0 + anchoEdificio - 1 && x < anchoPx; x++)
                    for (int y = bandaTecho + 3; y < bandaTecho + 3 + altoEdificio && y < altoPx; y++)
                    {
                        var c = tono;
                        if (capa == 1 && (x - x0) % 4 == 2 && (y - bandaTecho) % 4 == 1) c = ventanita;
                        if (x == x0) c = Oscuro(tono, 0.9f);
                        l.Punto(x, y, c);
                    }
                x0 += anchoEdificio + (capa == 0 ? 2 : 6);
            }
        }

        // — La calle al pie, con la línea amarilla cortada.
        l.Rect(0, bandaTecho, anchoPx, 3, calle);
        for (int x = 0; x < anchoPx; x += 8)
            l.Rect(x, bandaTecho + 1, 4, 1, new Color(0.86f, 0.80f, 0.36f));

        // — Reflejos diagonales sobre el vidrio.
        for (int i = 0; i < anchoPx; i++)
            for (int j = bandaTecho; j < altoPx; j++)
            {
                var hoja = (i + j) % 70;
                // 5 of every 70 diagonals get a translucent white wash that blends over whatever
                // is behind it.
                if (hoja < 4 || hoja == 7) l.Punto(i, j, maderaTranspa);
            }

        // los montantes de los cortes internos
        for (int i = 0; i < anchoPx; i += 64)
        {
            l.Rect(i, bandaTecho, 4, altoPx - bandaTecho, marcoR[2]);
            l.Rect(i, bandaTecho, 1, altoPx - bandaTecho, marcoR[3]);
            l.Rect(i + 3, bandaTecho, 1, altoPx - bandaTecho, marcoR[1]);
        }
        // travesaño del otro extremo
        l.Rect(0, altoPx - 4, anchoPx, 4, marcoR[2]);
        l.Rect(0, altoPx - 1, anchoPx, 1, marcoR[3]);
        l.Rect(0, altoPx - 4, anchoPx, 1, marcoR[1]);

        // — El cartel en el medio: un tablero lacado con el nombre en relieve.
        int px = cx - anchoCartel / 2;
        l.Rect(px, bandaTecho, anchoCartel, altoPx - bandaTecho, marcoD[2]);
        l.Rect(px, bandaTecho, 2, altoPx - bandaTecho, marcoD[3]);
        l.Rect(px + anchoCartel - 2, bandaTecho, 2, altoPx - bandaTecho, marcoD[1]);
        var pinturaTablero = new Color(0.10f, 0.09f, 0.13f);
        // The panel inset needs altoPx above 20, because at 20 or less the height is zero or
        // negative and nothing is drawn.
        l.Rect(px + 10, bandaTecho + 7, anchoCartel - 20, altoPx - bandaTecho - 16, pinturaTablero);
        var estilo = new FuentePixel.Estilo { arriba = new Color(1f, 0.88f, 0.45f), abajo = new Color(0.90f, 0.56f, 0.16f), contorno = new Color(0.30f, 0.14f, 0.04f), grosorContorno = 1, sombra = new Color(0, 0, 0, 0), sombraX = 0, sombraY = 0 };
        var titulo = FuentePixel.Renderizar("AUTOS", 2, estilo);
        l.Pegar(titulo, cx - titulo.width / 2, bandaTecho + 7 + (altoPx - bandaTecho - 16 - titulo.height) / 2);
        // — Apliques de latón a lo ancho del cartel.
        for (int k = px + 12; k < px + anchoCartel - 12; k += 4)
            l.Punto(k, altoPx - 1 - 8, k / 4 % 2 == 0 ? new Color(1f, 0.95f, 0.7f) : new Color(0.95f, 0.7f, 0.25f));
        // — La cornisa a lo largo de todo el ventanal.
        l.Rect(0, 0, anchoPx, bandaTecho, marcoD[0]);
        l.Rect(0, bandaTecho - 1, anchoPx, 1, marcoD[2]);

        return Guardar(clave, l);
    }
    public static Sprite Vereda(int anchoPx, int altoPx)
    {
        string clave = $"vereda_{anchoPx}x{altoPx}";
        if (cache.TryGetValue(clave, out var ya)) return ya;
        var l = new Lienzo(anchoPx, altoPx);
        // Baldosón de hormigón de verdad, no "lositas blancas": el mismo criterio
        // que usamos para el interior — gruesas líneas de mortero encapsulando
        // chapas oscuras de granito, cada tanto una sustituida. Los tonos salen
        // del mismo tinte de la familia del piso, pero al fondo de la escala.
        var grisR = Rampa(new Color(0.30f, 0.30f, 0.36f));
        for (int y = 0; y < altoPx; y++)
            for (int x = 0; x < anchoPx; x++)
            {
                int qx = x % 32, qy = y % 32;
                Color c = grisR[2]; // granito
                // A quarter of the 32-px slabs, chosen by hash, get a darker base.
                if (Azar(x / 32, y / 32, 21) < 0.25f) c = Mezcla(grisR[2], grisR[1], 0.5f); // chapa generosa
                int bx = qx % 8, by = qy % 8;
                // Each slab holds a 4 × 4 grid of 8-px cells, each with a bevelled 4-px square:
                // lit bottom and left edges, shaded top and right.
                if (bx >= 2 && bx <= 5 && by >= 2 && by <= 5)
                {
                    c = grisR[2]; // el borde exterior es el filo afilado de la sombra
                    if (by == 5 || bx == 2) c = grisR[3]; // pico de luz abajo a la derecha
                    if (by == 2 || bx == 5) c = grisR[1];
                }
                // Mortar goes last, on the first row and column of every slab.
                if (qx == 0 || qy == 0) c = grisR[0]; // mortero profundo en la ranura
                l.Punto(x, y, c);
            }
        return Guardar(clave, l);
    }
    public static Sprite Puerta()
    {
        if (cache.TryGetValue("puerta", out var ya)) return ya;
        var l = new Lienzo(96, 32);
        // La puerta vaivén no es blanca a secas: acero inox (rampa gris) tirando
        // a azul en el paneo de vidrio, que en planta baja es del color del cielo
        // (chapa y vidrio salen del mismo tinte).
        var chapa = Rampa(new Color(0.60f, 0.62f, 0.68f));
        var vidrioPaño = new Color(0.55f, 0.74f, 0.86f, 0.8f);
        var vidrioBajo = new Color(0.36f, 0.52f, 0.66f, 0.85f);
        var vidrioReflejo = new Color(0.92f, 0.97f, 1.00f, 0.9f);
        l.Rect(0, 8, 96, 16, chapa[2]);
        l.Rect(0, 23, 96, 1, chapa[3]);
        l.Rect(0, 8, 96, 1, chapa[1]);
        foreach (int x0 in new[] { 4, 49 })
        {
            // The glass has alpha below 1, so it blends over the steel plate underneath instead of
            // replacing it.
            l.Rect(x0, 11, 43, 10, vidrioPaño);
            l.Rect(x0, 11, 43, 3, vidrioBajo);
            // reflejo en banda diagonal
            for (int i = 0; i < 43; i++)
                if ((i + 3) % 14 < 2) l.Rect(x0 + i, 14, 1, 7, vidrioReflejo);
            // manija toscana, visible también al mirar de arriba
            int mx = x0 == 4 ? x0 + 38 : x0 + 2;
            l.Rect(mx, 13, 3, 6, chapa[0]);
            l.Rect(mx, 17, 3, 1, chapa[4]);
        }
        // tirador y bisagra interna
        l.Rect(47, 9, 2, 14, chapa[0]);
        // hoja de arriba y de abajo del vaivén
        l.Rect(0, 4, 96, 4, chapa[1]);
        l.Rect(0, 24, 96, 4, chapa[1]);
        l.Rect(0, 27, 96, 1, chapa[3]);
        // sensor de apertura (cámara de rayos infrarrojos) como en el mockup
        l.Rect(44, 28, 8, 3, new Color(0.18f, 0.18f, 0.22f));
        l.Punto(47, 29, new Color(0.95f, 0.25f, 0.2f));
        l.Contornear(new Color(0.08f, 0.06f, 0.12f), 0.55f);
        return Guardar("puerta", l);
    }

    public static Sprite Felpudo()
    {
        if (cache.TryGetValue("felpudo", out var ya)) return ya;
        var l = new Lienzo(90, 24);
        var negroR = Rampa(new Color(0.20f, 0.20f, 0.25f));
        l.RectRedondo(0, 0, 90, 24, 2, negroR[1]);
        l.RectRedondo(1, 1, 88, 22, 2, negroR[2]);
        for (int x = 3; x < 87; x++)
            for (int y = 3; y < 21; y++)
                if ((x + y) % 4 == 0) l.Punto(x, y, negroR[1]);
        var estilo = new FuentePixel.Estilo { arriba = new Color(0.98f, 0.84f, 0.36f), abajo = new Color(0.90f, 0.62f, 0.20f), contorno = negroR[0], grosorContorno = 1, sombra = new Color(0, 0, 0, 0) };
        var texto = FuentePixel.Renderizar("BIENVENIDOS", 1, estilo);
        l.Pegar(texto, 45 - texto.width / 2, 12 - texto.height / 2);
        return Guardar("felpudo", l);
    }

    // El escritorio de ventas: madera con cajones, compu con la planilla de
    // ventas y la tabaquera de acero que se ve en el mockup. Para mí, un objeto
    // no alcanzaba con la paleta: tiene volumen, luz de arriba-izquierda y
    // cantos, no una tira plana de un solo tono.
    public static Sprite Escritorio()
    {
        if (cache.TryGetValue("escritorio", out var ya)) return ya;
        var l = new Lienzo(84, 48);
        int ox = 2, oy = 2; // la compu y la taza se salen por encima de la tapa: el frente plano era lo que quedaba aplastado
        int an = 80, al = 44;
        var maderaR = Rampa(new Color(0.52f, 0.33f, 0.19f));
        // Sombra de contacto difusa (con esquinas redondeadas) para que no flote
        l.RectRedondo(ox + 2, oy - 2, an, al, 3, new Color(0.10f, 0.06f, 0.18f, 0.30f));
        // Tapa: una tira por fila siguiendo una ondulación lenta de lado a lado
        // (falso moire de veta, inmóvil a propósito).
        for (int y = 0; y < al; y++)
            for (int x = 0; x < an; x++)
            {
                int dist = Mathf.Max(0, Mathf.Max(2 - x, x - (an - 3))); // esquinas redondeadas
                int dy = Mathf.Max(0, Mathf.Max(2 - y, y - (al - 3)));
                if (dist * dist + dy * dy > 4) continue;
                // The grain is a sine of the row, bent by noise. The bands curve but stay fixed
                // between calls.
                float veta = Mathf.Sin((y + RuidoSuave(x, y, 9f, 2) * 6f) * 1.3f);
                int banda = veta > 0.8f ? 3 : veta < -0.85f ? 1 : 2;
                if (y >= al - 2 || x <= 1) banda = 4; // borde de frente bajo la luz
                // This runs after the front-edge rule and overrides it where the two meet: the top
                // and right edges stay dark.
                if (y <= 2 || x >= an - 2) banda = y <= 0 || x >= an - 1 ? 0 : 1;
                l.Punto(ox + x, oy + y, maderaR[banda]);
            }
        // Monitor grande de frente
        var cristalR = Rampa(new Color(0.18f, 0.36f, 0.30f));
        l.RectRedondo(ox + 42, oy + 5, 34, 15, 2, cristalR[1]);
        l.RectRedondo(ox + 43, oy + 6, 32, 13, 2, cristalR[2]);
        l.Rect(ox + 44, oy + 17, 30, 1, cristalR[3]); // charnela arriba
        var negroP = new Color(0.14f, 0.14f, 0.18f);
        var pantalla = new Color(0.08f, 0.16f, 0.26f);
        l.Rect(ox + 54, oy + 20, 12, 3, Oscuro(negroP, 0.8f)); // soporte
        l.Rect(ox + 58, oy + 22, 4, 4, negroP);
        l.Rect(ox + 49, oy + 25, 22, 15, negroP);
        l.Rect(ox + 50, oy + 26, 20, 13, pantalla);
        // barras de ventas con distinto ritmo, cada quinta resaltada en
        // amarillo
        for (int i = 0; i < 18; i++)
        {
            // i*7%3 is (i×7) mod 3, cycling 0, 1, 2. Bar i = 4 is 2 + 2 + 1 = 5 tall. The later
            // bars would exceed 10 and are capped there.
            int barra = 2 + i / 2 + i * 7 % 3;
            // Bars 4, 9 and 14 are yellow.
            var col = (i % 5) == 4 ? new Color(0.98f, 0.80f, 0.30f) : new Color(0.35f, 0.85f, 0.55f);
            l.Rect(ox + 51 + i, oy + 27, 1, Mathf.Min(barra, 10), col);
        }
        l.Rect(ox + 50, oy + 38, 20, 1, new Color(0.30f, 0.50f, 0.66f)); // línea de datos fija
        l.Punto(ox + 69, oy + 26, new Color(0.40f, 0.95f, 0.50f));
        l.Rect(ox + 45, oy + 8, 22, 8, new Color(0.22f, 0.22f, 0.27f));  // teclado con filas de teclas
        for (int i = 0; i < 3; i++) for (int j = 0; j < 10; j++) l.Punto(ox + 46 + j * 2, oy + 10 + i * 2, new Color(0.66f, 0.67f, 0.74f));
        l.Rect(ox + 52, oy + 9, 8, 1, new Color(0.66f, 0.67f, 0.74f)); // espaciadora
        // Tabaquera de metal (la del mockup del escritorio)
        l.RectRedondo(ox + 70, oy + 8, 4, 6, 1, new Color(0.88f, 0.88f, 0.92f));
        l.Punto(ox + 71, oy + 12, new Color(0.55f, 0.55f, 0.62f));
        // Montoncito de papeles con cara vuelta y lomo sombreado
        var papel = new Color(0.96f, 0.96f, 0.93f);
        var papelSombra = new Color(0.80f, 0.80f, 0.84f);
        var papelOscuro = new Color(0.55f, 0.56f, 0.64f);
        l.Rect(ox + 22, oy + 17, 15, 18, papelSombra); // cara de atrás
        l.Rect(ox + 21, oy + 18, 15, 18, papel);
        for (int i = 0; i < 6; i++)                    // renglones de datos
            l.Rect(ox + 23, oy + 32 - i * 3, i == 5 ? 6 : 11, 1, papelOscuro);
        l.Rect(ox + 23, oy + 20, 5, 2, new Color(0.30f, 0.45f, 0.78f));
        // Una lapicera — cada papel sobre el escritorio se siente usado y no
        // recién impreso.
        l.Linea(ox + 37, oy + 19, ox + 41, oy + 29, new Color(0.20f, 0.35f, 0.80f)); // lapicera
        l.Punto(ox + 41, oy + 29, new Color(0.95f, 0.85f, 0.30f));
        // Taza de café de loza vista desde arriba, al lado del escritorio
        l.Circulo(ox + 43.5f, oy + 34.5f, 3.4f, new Color(0.94f, 0.94f, 0.97f));
        l.Circulo(ox + 43.5f, oy + 34.5f, 2.2f, new Color(0.33f, 0.19f, 0.10f));
        l.Punto(ox + 43, oy + 35, new Color(0.62f, 0.42f, 0.26f));
        l.Rect(ox + 47, oy + 33, 1, 3, new Color(0.84f, 0.84f, 0.9f)); // asa
        // Y una planta chica en una maceta, para que el escritorio no sea sólo
        // papel y madera.
        l.Circulo(ox + 75.5f, oy + 36.5f, 3.6f, new Color(0.70f, 0.38f, 0.24f));
        l.Circulo(ox + 75.5f, oy + 36.5f, 2.6f, new Color(0.24f, 0.54f, 0.28f));
        l.Punto(ox + 75, oy + 37, new Color(0.46f, 0.76f, 0.40f));
        l.Punto(ox + 77, oy + 35, new Color(0.46f, 0.76f, 0.40f));
        // Cartelito con el nombre del depto en la punta que mira a los empleados
        var letra = new FuentePixel.Estilo { arriba = new Color(0.22f, 0.13f, 0.04f), abajo = new Color(0.22f, 0.13f, 0.04f), contorno = new Color(0, 0, 0, 0), grosorContorno = 0, sombra = new Color(0, 0, 0, 0) };
        var cartel = FuentePixel.Renderizar("VENTAS", 1, letra);
        // The plate is 4 px wider than the text and the text is pasted 2 px in, giving equal
        // margins.
        int cw = cartel.width + 4, ch = cartel.height + 1;
        l.Rect(ox + 4, oy + 2, cw, ch, new Color(0.62f, 0.44f, 0.16f));
        l.Rect(ox + 4, oy + 3, cw, ch - 1, new Color(0.88f, 0.70f, 0.30f));
        l.Rect(ox + 4, oy + 2 + ch - 1, cw, 1, new Color(1f, 0.90f, 0.55f));
        l.Pegar(cartel, ox + 6, oy + 2);
        l.Contornear(new Color(0.08f, 0.05f, 0.04f), 0.55f);
        return Guardar("escritorio", l);
    }

    public static Sprite Silla()
    {
        if (cache.TryGetValue("silla", out var ya)) return ya;
        var l = new Lienzo(30, 30);
        // The shadow is drawn first and the outline last, so the outline wraps around the casters
        // and arms too.
        var cueroR = Rampa(new Color(0.20f, 0.20f, 0.28f));
        var brazo = new Color(0.12f, 0.12f, 0.16f);
        // Vista desde arriba: respaldo mullido y ancho, asiento abajo con sus
        // brazos sobresaliendo a cada lado, ruedas negras que apenas asoman el
        // borde del círculo. Primero imprimimos la sombra de contacto y al
        // final el contorno.
        l.Circulo(16f, 14f, 11f, new Color(0.10f, 0.06f, 0.18f, 0.25f));
        for (int k = 0; k < 5; k++)
        {
            // Five casters 72° apart on a 10.5-px circle, rotated 0.3 rad so none points straight
            // along an axis.
            float ang = k * Mathf.PI * 2f / 5f + 0.3f;
            l.Circulo(15f + Mathf.Cos(ang) * 10.5f, 15f + Mathf.Sin(ang) * 10.5f, 1.4f, brazo);
        }
        l.RectRedondo(6, 9, 18, 16, 5, cueroR[1]); // respaldo abierto hacia adelante
        l.RectRedondo(7, 10, 16, 14, 4, cueroR[2]);
        l.RectRedondo(9, 15, 10, 7, 3, cueroR[3]); // costuras del cuero
        l.Punto(10, 20, cueroR[4]); l.Punto(11, 20, cueroR[4]);
        l.Rect(4, 11, 3, 11, cueroR[0]); // brazos
        l.Rect(23, 11, 3, 11, cueroR[0]);
        l.Rect(4, 20, 3, 1, cueroR[2]); l.Rect(23, 20, 3, 1, cueroR[2]);
        // cabecera y asiento
        l.Elipse(15f, 6.5f, 9.5f, 3f, cueroR[1]);
        l.Elipse(15f, 7f, 8f, 1.6f, cueroR[2]);
        l.Rect(10, 8, 10, 1, cueroR[3]); // costura del respaldo
        l.Contornear(new Color(0.06f, 0.05f, 0.10f), 0.55f);
        return Guardar("silla", l);
    }

    // Planta de interior vista desde arriba: macetón de cerámica pintado
    // de antes (el "texto" que tapaba el follaje nunca aparecía en captura:
    // café oscuro sobre la cara de sombra del macetón). Como el single de
    // arriba cabía en 16 de ancho y se amontonaban 3 seguidos se hicieron 3
    // variantes (helecho/rosetón/abanico) y un lienzo de 36.
    public static Sprite Planta(int variante = 0)
    {
        // Any integer maps to 0..2, so the cache holds at most three plants.
        variante = Mathf.Abs(variante) % 3;
        string clave = $"planta_{variante}";
        if (cache.TryGetValue(clave, out var ya)) return ya;
        var l = new Lienzo(36, 36);
        float cx = 17.5f, cy = 17.5f;
        var hojaR = Rampa(variante == 1 ? new Color(0.22f, 0.50f, 0.26f) : new Color(0.20f, 0.56f, 0.32f));
        var macetaR = Rampa(variante == 2 ? new Color(0.88f, 0.86f, 0.82f) : new Color(0.72f, 0.40f, 0.24f));
        // The shadow is shifted right and down. It ends up covered everywhere except where it
        // pokes past the pot.
        l.Circulo(cx + 1.5f, cy - 1.5f, 11.5f, new Color(0.10f, 0.06f, 0.18f, 0.30f));
        l.Circulo(cx, cy, 11f, macetaR[1]);
        l.Circulo(cx - 0.5f, cy + 0.5f, 10.4f, macetaR[3]);
        l.Circulo(cx, cy, 9.2f, macetaR[2]);
        l.Circulo(cx, cy, 8f, new Color(0.26f, 0.17f, 0.12f));
        switch (variante)
        {
            case 0: // helecho/palmera: 9 frondes largas, cada una con pínulas paralelas que se acortan hacia las puntas
                for (int k = 0; k < 9; k++)
                {
                    float ang = k * Mathf.PI * 2f / 9f + 0.2f;
                    // Fronds cycle through lengths 13, 14.5 and 16. The longest ends at 33.5 px,
                    // inside the 36-px canvas.
                    float largo = 13f + (k % 3) * 1.5f;
                    for (float t = 0f; t < largo; t += 0.5f)
                    {
                        float ancho = Mathf.Sin(t / largo * Mathf.PI) * 2.6f;
                        float px = cx + Mathf.Cos(ang) * t, py = cy + Mathf.Sin(ang) * t;
                        float pnx = -Mathf.Sin(ang), pny = Mathf.Cos(ang);
                        for (float off = -ancho; off <= ancho; off += 0.5f)
                        {
                            int banda = off > 0.6f ? 3 : off < -0.6f ? 1 : 2;
                            // Fronds pointing downward get one band darker.
                            if (Mathf.Sin(ang) < -0.3f) banda = Mathf.Max(0, banda - 1);
                            l.Punto(Mathf.RoundToInt(px + pnx * off), Mathf.RoundToInt(py + pny * off), hojaR[banda]);
                        }
                        if (t > 2f) l.Punto(Mathf.RoundToInt(px), Mathf.RoundToInt(py), hojaR[4]);
                    }
                }
                break;
            case 1: // suculenta rosetón: setenta hojitas repartidas al azar alrededor del centro
                for (int k = 0; k < 70; k++)
                {
                    float ang = Azar(k, 1, 31) * Mathf.PI * 2f;
                    // The square root spreads the leaves evenly over the disc's area instead of
                    // bunching them at the centre.
                    float t = Mathf.Sqrt(Azar(k, 2, 31)) * 10.5f;
                    float px = cx + Mathf.Cos(ang) * t, py = cy + Mathf.Sin(ang) * t;
                    float dyOff = (py - cy) / 10.5f - (px - cx) / 21f;
                    int banda = dyOff > 0.35f ? 3 : dyOff < -0.4f ? 1 : 2;
                    l.Elipse(px, py, 1.8f, 1.3f, hojaR[banda]);
                    if (banda == 3 && k % 3 == 0) l.Punto(Mathf.RoundToInt(px), Mathf.RoundToInt(py + 1), hojaR[4]);
                }
                break;
            default: // hoja/abanico: 5 hojas grandes radiando, nervadura central y dos laterales
                for (int k = 0; k < 5; k++)
                {
                    float ang = k * Mathf.PI * 2f / 5f + 0.5f;
                    float px = cx + Mathf.Cos(ang) * 7f, py = cy + Mathf.Sin(ang) * 7f;
                    int banda = Mathf.Sin(ang) > 0.3f ? 3 : Mathf.Sin(ang) < -0.5f ? 1 : 2;
                    l.Elipse(px, py, 6.5f, 5f, hojaR[banda]);
                    for (int ladoIdx = -1; ladoIdx <= 1; ladoIdx += 2)
                        l.Linea(Mathf.RoundToInt(px), Mathf.RoundToInt(py), Mathf.RoundToInt(px + Mathf.Cos(ang + ladoIdx * 1.2f) * 6f), Mathf.RoundToInt(py + Mathf.Sin(ang + ladoIdx * 1.2f) * 5f), hojaR[0]);
                    l.Linea(Mathf.RoundToInt(cx), Mathf.RoundToInt(cy), Mathf.RoundToInt(px + Mathf.Cos(ang) * 4f), Mathf.RoundToInt(py + Mathf.Sin(ang) * 3f), hojaR[4]);
                }
                break;
        }
        // The outline runs after the leaves so it follows the foliage that reaches past the pot.
        l.Contornear(new Color(0.04f, 0.08f, 0.06f), 0.55f);
        return Guardar(clave, l);
    }

    public static Sprite Sillon()
    {
        if (cache.TryGetValue("sillon", out var ya)) return ya;
        var l = new Lienzo(86, 36);
        var tela = Rampa(new Color(0.20f, 0.42f, 0.46f));
        l.RectRedondo(4, 0, 80, 32, 4, new Color(0.10f, 0.06f, 0.18f, 0.30f));
        l.RectRedondo(2, 2, 82, 30, 4, tela[1]);
        l.RectRedondo(2, 2, 82, 9, 3, tela[0]); // refuerzo trasero
        l.Rect(6, 9, 74, 2, tela[1]);           // costura entre respaldo y asiento
        l.RectRedondo(2, 2, 10, 30, 3, tela[2]);  // apoyabrazos
        l.RectRedondo(74, 2, 10, 30, 3, tela[2]);
        l.Rect(3, 28, 8, 2, tela[3]);           // borde iluminado
        l.Rect(75, 28, 8, 2, tela[3]);
        foreach (int bx in new[] { 13, 44 })
        {
            l.RectRedondo(bx, 11, 30, 19, 3, tela[2]);
            l.Rect(bx + 2, 26, 26, 2, tela[3]);
            l.Rect(bx + 4, 27, 6, 1, tela[4]);
            for (int x = bx + 2; x < bx + 28; x += 2) l.Punto(x, 13, tela[1]); // capitoné
        }
        l.Contornear(new Color(0.04f, 0.06f, 0.10f), 0.55f);
        return Guardar("sillon", l);
    }

    public static Sprite MesaRatona()
    {
        if (cache.TryGetValue("mesa_ratona", out var ya)) return ya;
        var l = new Lienzo(50, 28);
        var tapa = new Color(0.62f, 0.80f, 0.86f, 0.75f);
        var hierro = Rampa(new Color(0.50f, 0.52f, 0.58f));
        l.RectRedondo(4, 0, 44, 24, 3, new Color(0.10f, 0.06f, 0.18f, 0.25f));
        l.RectRedondo(2, 2, 46, 24, 3, hierro[2]);
        l.RectRedondo(4, 4, 42, 20, 2, tapa);
        l.Rect(4, 21, 42, 1, new Color(1f, 1f, 1f, 0.5f)); // reflejo de la tapa
        // revistas y diario por encima del vidrio
        l.Rect(8, 7, 12, 15, new Color(0.92f, 0.3f, 0.25f));
        l.Rect(9, 12, 10, 3, new Color(0.95f, 0.95f, 0.95f));
        l.Rect(10, 18, 8, 2, new Color(1f, 0.85f, 0.3f));
        l.Rect(23, 6, 12, 15, new Color(0.25f, 0.45f, 0.85f));
        l.Rect(24, 11, 10, 3, new Color(0.9f, 0.9f, 0.95f));
        l.Rect(25, 17, 8, 2, new Color(0.95f, 0.95f, 0.95f));
        l.Circulo(40.5f, 15.5f, 2.6f, new Color(0.85f, 0.94f, 1f, 0.9f)); // vasito de agua
        l.Punto(40, 16, Color.white);
        l.Contornear(new Color(0.06f, 0.06f, 0.10f), 0.55f);
        return Guardar("mesa_ratona", l);
    }

    public static Sprite AlfombraEspera()
    {
        if (cache.TryGetValue("alfombra_espera", out var ya)) return ya;
        var l = new Lienzo(130, 70);
        var arena = Rampa(new Color(0.78f, 0.70f, 0.56f));
        for (int y = 0; y < 70; y++)
            for (int x = 0; x < 130; x++)
            {
                // The oval is normalised to 0..1. r > 0.86 is the rim, 0.62–0.68 the embroidered
                // ring and 0.20–0.25 the inner guard.
                float ex = (x - 64.5f) / 64f, ey = (y - 34.5f) / 34f;
                float r = ex * ex + ey * ey;
                if (r > 1f) continue; // óvalo
                var c = Azar(x, y, 41) < 0.30f ? arena[1] : arena[2];
                if (r > 0.86f) c = arena[1];
                if (r > 0.62f && r < 0.68f) c = arena[0]; // borde bordado
                if (r < 0.25f && r > 0.2f) c = arena[3];   // guarda central suave
                l.Punto(x, y, c);
            }
        return Guardar("alfombra_espera", l);
    }

    public static Sprite Dispenser()
    {
        if (cache.TryGetValue("dispenser", out var ya)) return ya;
        var l = new Lienzo(28, 28);
        var cuerpoR = Rampa(new Color(0.88f, 0.89f, 0.92f));
        var agua = new Color(0.30f, 0.62f, 0.92f);
        l.RectRedondo(3, 1, 23, 23, 3, new Color(0.10f, 0.06f, 0.18f, 0.30f));
        l.RectRedondo(2, 3, 22, 22, 3, cuerpoR[2]); // cuerpo
        l.Rect(3, 22, 20, 2, cuerpoR[3]);           // borde iluminado arriba
        // bidón transparente con burbujas, sobre el cuerpo
        l.Circulo(13f, 14f, 8.2f, Oscuro(agua, 0.75f));
        l.Circulo(13f, 14f, 7f, agua);
        l.Circulo(11f, 16f, 3f, Mezcla(agua, Color.white, 0.35f)); // reflejo
        l.Punto(10, 17, Color.white);
        // boquilla y botón
        l.Circulo(13f, 14f, 2f, Oscuro(agua, 0.6f));
        l.Circulo(23f, 5f, 2.2f, new Color(0.97f, 0.97f, 0.97f));
        l.Contornear(new Color(0.06f, 0.08f, 0.14f), 0.55f);
        return Guardar("dispenser", l);
    }

    public static Sprite Telefono()
    {
        if (cache.TryGetValue("telefono", out var ya)) return ya;
        var l = new Lienzo(24, 24);
        var camaraR = Rampa(new Color(0.16f, 0.16f, 0.21f)); // negro plateado
        var bajoR = Rampa(new Color(0.84f, 0.18f, 0.18f));   // rojo de emergencia
        l.RectRedondo(3, 1, 19, 18, 3, new Color(0.10f, 0.06f, 0.18f, 0.35f));
        l.RectRedondo(2, 2, 19, 17, 3, camaraR[2]); // caja de cámara
        l.Rect(3, 17, 17, 1, camaraR[3]);           // borde iluminado
        // mirilla y teclado indicador
        l.Rect(5, 11, 8, 4, new Color(0.4f, 0.7f, 0.45f));
        l.Rect(6, 13, 5, 1, new Color(0.2f, 0.4f, 0.25f));
        for (int fila = 0; fila < 3; fila++)
            for (int c = 0; c < 3; c++)
                l.Rect(5 + c * 3, 3 + fila * 2 + (fila > 0 ? 0 : 0), 2, 1, new Color(0.86f, 0.86f, 0.9f));
        // auricular atravesado
        l.Rect(14, 4, 4, 9, camaraR[1]);
        l.RectRedondo(1, 15, 22, 7, 3, bajoR[1]);   // base roja sobresaliendo
        l.RectRedondo(2, 16, 20, 5, 2, bajoR[2]);
        l.Rect(6, 19, 12, 1, bajoR[3]);
        l.Punto(4, 20, bajoR[4]);
        l.Punto(19, 20, bajoR[4]);
        // cable en espiral
        for (int yy = 3; yy < 15; yy++) l.Punto(22 + ((yy & 1) != 0 ? 1 : 0), yy, (yy & 1) == 0 ? bajoR[1] : bajoR[0]);
        l.Contornear(new Color(0.06f, 0.04f, 0.08f), 0.55f);
        return Guardar("telefono", l);
    }

    // Textura 1x1 lisa: se estira a cualquier tamaño para bandas y cortinas del
    // escenario.
    public static Texture2D Liso(Color color)
    {
        string clave = "liso_" + ColorUtility.ToHtmlStringRGBA(color);
        // The cache holds the Sprite and the Texture2D comes back through it. The key includes
        // alpha, so translucent and opaque colours are kept apart.
        if (cache.TryGetValue(clave, out var ya)) return ya.texture;
        var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        t.SetPixel(0, 0, color);
        // Apply uploads the pixel to the GPU. Without it the texture keeps its initial contents.
        t.Apply();
        cache[clave] = Sprite.Create(t, new Rect(0, 0, 1, 1), Vector2.zero);
        return t;
    }

    public enum LadoSalon { Abajo, Arriba, Derecha, Izquierda }
}
