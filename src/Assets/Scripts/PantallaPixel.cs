using UnityEngine;

/// <summary>
/// Lienzo de baja resolución: unas 360 celdas de alto, cada una estirada a un tamaño entero de
/// píxeles de pantalla. Todo se pinta por código en un arreglo de píxeles y se muestra de una vez
/// con GUI.DrawTexture, sin filtrado, para que se vea en pixel art.
/// </summary>
public class PantallaPixel
{
    /// <summary>
    /// 4×4 ordered threshold values 0..15, read by Trama and Umbral.
    /// </summary>
    static readonly int[] bayer = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };

    public readonly int ancho, alto, tam; // ancho/alto en celdas del juego, tam = estiramiento entero
    readonly Color32[] px;
    readonly Texture2D textura;

    public int corrX, corrY; // se suma a toda escritura (la cámara le mueve el marco)

    public PantallaPixel(int anchoPantalla, int altoPantalla)
    {
        // Entero: con unas 360 celdas de alto cada celda ocupa la misma cantidad de píxeles de pantalla.
        tam = Mathf.Max(1, Mathf.RoundToInt(altoPantalla / 360f));
        // Rounding up covers the whole screen. A 1366×768 screen gives tam 2 and a 683×384 canvas,
        // where any leftover partial cell is drawn past the edge.
        ancho = Mathf.CeilToInt(anchoPantalla / (float)tam);
        alto = Mathf.CeilToInt(altoPantalla / (float)tam);
        px = new Color32[ancho * alto];
        textura = new Texture2D(ancho, alto, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
    }

    /// <summary>¿Sirve para esta pantalla, o cambió (giró, resolución de ventana)? Entonces hay que hacer otra.</summary>
    public bool SirvePara(int anchoPantalla, int altoPantalla)
    {
        // Uses the same tam rule as the constructor, so a canvas that still fits and keeps its
        // scale is reused.
        return tam == Mathf.Max(1, Mathf.RoundToInt(altoPantalla / 360f))
            && ancho * tam >= anchoPantalla && alto * tam >= altoPantalla;
    }

    /// <summary>Suelta la textura, cuando este lienzo se reemplaza por otro.</summary>
    public void Liberar()
    {
        Object.Destroy(textura);
    }

    public void Limpiar()
    {
        System.Array.Clear(px, 0, px.Length);
        // The camera offset is reset as well, so it has to be set again after every clear.
        corrX = corrY = 0;
    }

    /// <summary>Una celda en la posición (x, y) de juego, con su opacidad (1 = tapa lo de atrás).</summary>
    public void Punto(int x, int y, Color c)
    {
        x += corrX; y += corrY;
        if (x < 0 || y < 0 || x >= ancho || y >= alto || c.a <= 0f) return;
        // Row 0 of the texture is at the bottom, so game y = 0 ends up as the top row on screen
        // and y grows downward.
        int indice = (alto - 1 - y) * ancho + x;
        // Opaque cells skip blending. For the rest a > 0 is guaranteed because c.a > 0 was checked
        // above.
        if (c.a >= 1f) { px[indice] = c; return; }
        Color detras = px[indice];
        float a = c.a + detras.a * (1f - c.a);
        Color mezcla = (c * c.a + detras * detras.a * (1f - c.a)) / a;
        mezcla.a = a;
        px[indice] = mezcla;
    }

    public void Rect(int x, int y, int w, int h, Color c)
    {
        // A zero or negative w or h draws nothing. Clipping happens per cell in Punto.
        for (int fila = y; fila < y + h; fila++)
            for (int col = x; col < x + w; col++) Punto(col, fila, c);
    }

    /// <summary>Brillo de 4 puntas con centro blanco, para los destellos.</summary>
    public void Destello(int x, int y, int largo, Color c)
    {
        Punto(x, y, Color.white);
        for (int paso = 1; paso <= largo; paso++)
        {
            // The tip uses c, and the inner arm cells use a colour halfway between white and c.
            Color brazo = paso == largo ? c : Color.Lerp(Color.white, c, 0.5f);
            Punto(x + paso, y, brazo); Punto(x - paso, y, brazo);
            Punto(x, y + paso, brazo); Punto(x, y - paso, brazo);
        }
    }

    /// <summary>
    /// Imagen lista con su posición y una escala entera (cada celda del arte se dibuja escala×escala).
    /// hastaColumna corta el arte (el auto desaparece por el borde del salón al irse).
    /// alfa por debajo de 1 deja celdas vacías con la trama de Trama, según su posición.
    /// brillo (si no es NaN) pone un reflejo blanco en diagonal sobre las partes claras del arte.
    /// </summary>
    public void Pegar(Imagen im, int x, int y, int escala = 1, int hastaColumna = int.MaxValue,
        float alfa = 1f, float brillo = float.NaN)
    {
        if (alfa <= 0f) return;
        // hastaColumna counts source columns, before scaling.
        int ancho = Mathf.Min(im.ancho, hastaColumna);
        for (int fila = 0; fila < im.alto; fila++)
        {
            // Source rows run bottom-up, so fila 0 is the image's top row and is drawn at y.
            int srcY = im.alto - 1 - fila;
            for (int col = 0; col < ancho; col++)
            {
                Color32 c32 = im.px[srcY * im.ancho + col];
                if (c32.a == 0) continue;
                Color c = c32;
                // Only light pixels get the shine. The band follows col + 0.6·fila = brillo, with
                // cells within 3 blended 80% toward white and cells within 7 blended 45%.
                if (!float.IsNaN(brillo) && c.r + c.g > 1.1f)
                {
                    // La banda blanca en diagonal, con el centro un poco más fuerte.
                    float d = Mathf.Abs(col + fila * 0.6f - brillo);
                    if (d < 7f) c = Color.Lerp(c, Color.white, d < 3f ? 0.8f : 0.45f);
                }
                for (int sy = 0; sy < escala; sy++)
                    for (int sx = 0; sx < escala; sx++)
                    {
                        int gx = x + col * escala + sx, gy = y + fila * escala + sy;
                        // The pattern uses game coordinates, before corrX and corrY are added in
                        // Punto.
                        if (alfa < 1f && !Trama(gx, gy, alfa)) continue;
                        Punto(gx, gy, c);
                    }
            }
        }
    }

    public void Dibujar()
    {
        textura.SetPixels32(px);
        textura.Apply(false);
        // The drawn rectangle can extend past the screen by up to tam - 1 pixels on each axis.
        GUI.DrawTexture(new Rect(0, 0, ancho * tam, alto * tam), textura);
    }

    /// <summary>
    /// Transparencia por trama ordenada: ¿la celda (x, y) se dibuja con la intensidad f
    /// (1 = siempre, 0 = nunca)? La matriz de Bayer de 4×4 reparte parejo las celdas vacías.
    /// </summary>
    public static bool Trama(int x, int y, float f)
    {
        // f = 0.5 passes the cells whose value is 7 or less, which is 8 of the 16. f = 1 passes
        // all of them and f = 0 passes none.
        return f * 16f > bayer[(y & 3) * 4 + (x & 3)] + 0.5f;
    }

    /// <summary>
    /// El mismo patrón que Trama pero como umbral entre 0 y 1 para la celda (x, y).
    /// </summary>
    public static float Umbral(int x, int y)
    {
        // Ranges from 0.03125 to 0.96875.
        return (bayer[(y & 3) * 4 + (x & 3)] + 0.5f) / 16f;
    }

    /// <summary>Redondea t (entre 0 y 1) hacia arriba a la cantidad de pasos dada.</summary>
    public static float Escalon(float t, int pasos)
    {
        // For example, t = 0.3 with 4 steps gives Ceil(1.2) / 4 = 0.5.
        return Mathf.Clamp01(Mathf.Ceil(Mathf.Clamp01(t) * pasos) / pasos);
    }
}

/// <summary>Un Texture2D de origen convertido a arreglo de píxeles, para pegarlo a otra escala.</summary>
public class Imagen
{
    public Color32[] px;
    public int ancho, alto;

    public static Imagen De(Texture2D t)
    {
        return new Imagen { px = t.GetPixels32(), ancho = t.width, alto = t.height };
    }

    /// <summary>Un texto ya dibujado (FuentePixel), empaquetado para pegarlo a una escala entera cualquiera.</summary>
    public static Imagen Texto(string texto, int escala, bool dorado = false)
    {
        // The key holds the text, scale and style, so each combination is rendered once and kept
        // for good.
        string clave = "texto|" + texto + "|" + escala + "|" + dorado;
        if (cache.TryGetValue(clave, out Imagen hecha)) return hecha;
        Texture2D textura = FuentePixel.Renderizar(texto, escala, dorado ? FuentePixel.Estilo.Dorado(escala) : FuentePixel.Estilo.Blanco(escala));
        // The rendered texture is only needed to copy its pixels.
        hecha = De(textura); Object.Destroy(textura);
        cache[clave] = hecha;
        return hecha;
    }

    /// <summary>Los píxeles de un sprite, guardados con la clave dada.</summary>
    public static Imagen DeSprite(Sprite s, string clave)
    {
        // Shares the cache with Texto. A key that was used before returns the stored pixels even
        // if s is a different sprite.
        if (cache.TryGetValue(clave, out Imagen hecha)) return hecha;
        Rect r = s.textureRect;
        // textureRect picks out only this sprite's area of its texture.
        Color[] colores = s.texture.GetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height);
        Color32[] px = new Color32[colores.Length];
        for (int i = 0; i < colores.Length; i++) px[i] = colores[i];
        hecha = new Imagen { px = px, ancho = (int)r.width, alto = (int)r.height };
        cache[clave] = hecha;
        return hecha;
    }

    static readonly System.Collections.Generic.Dictionary<string, Imagen> cache =
        new System.Collections.Generic.Dictionary<string, Imagen>();
}
