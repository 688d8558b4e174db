using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites del Modo Clásico, pintados al vuelo con código. Las figuras son deliberadamente simplificadas.
/// </summary>
public static class SpritesClasicos
{
    private const int PixelesPorUnidad = 32; // último argumento de Sprite.Create: cuántos píxeles = 1u a escala 1.

    private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
    private static Sprite telefonoGuardado;

    private static Color Oscuro(Color c, float factor) => new Color(c.r * factor, c.g * factor, c.b * factor, c.a);
    private static Color Claro(Color c, float factor) => Color.Lerp(c, Color.white, factor);

    /// <summary>Auto mirando hacia la derecha. La silueta difiere por carrocería (un sedán simple son 58x27 px a
    /// 32 px/unidad ~= 1.8u de largo x 0.84u de ancho). Se guarda el Sprite resultante en cache por carrocería+color
    /// así no se repinta cada vez.</summary>
    public static Sprite Auto(Carroceria carroceria, Color color)
    {
        // The key holds only the RGB hex of the color, so two colors that differ only in alpha
        // share one cached sprite.
        string clave = "clasico_auto_" + carroceria + "_" + ColorUtility.ToHtmlStringRGB(color);
        if (cache.TryGetValue(clave, out Sprite reutilizado)) return reutilizado;

        int lienzoAncho;
        int lienzoAlto;
        switch (carroceria)
        {
            case Carroceria.Compacto: lienzoAncho = 50; lienzoAlto = 26; break;
            case Carroceria.Pickup: lienzoAncho = 64; lienzoAlto = 28; break;
            case Carroceria.Furgon: lienzoAncho = 62; lienzoAlto = 30; break;
            case Carroceria.Suv: lienzoAncho = 60; lienzoAlto = 30; break;
            case Carroceria.Deportivo: lienzoAncho = 58; lienzoAlto = 24; break;
            default: lienzoAncho = 58; lienzoAlto = 27; break;
        }

        var l = new Lienzo(72, 40); // lienzo con margen alrededor para las ruedas/faros.
        // This centers the body on the fixed 72x40 canvas with integer division. For a sedan
        // (58x27), ox = 7 and oy = (40-27)/2 = 6.
        int ox = (72 - lienzoAncho) / 2;
        int oy = (40 - lienzoAlto) / 2;
        Color contorno = new Color(0.08f, 0.08f, 0.09f);
        Color vidrio = new Color(0.55f, 0.72f, 0.82f);
        Color vidrioOscuro = new Color(0.3f, 0.42f, 0.52f);
        Color faro = new Color(1f, 0.95f, 0.62f);
        Color ojo = new Color(0.85f, 0.1f, 0.1f);

        // Ruedas (arriba y abajo del lienzo, asomando fuera de la carrocería).
        int ruedaLargo = 9, ruedaAlto = 3;
        int ruedaDelanteraX = ox + lienzoAncho - 15, ruedaTraseraX = ox + 6;
        // The wheels are painted before the body. Each wheel is 4 rows tall starting 2 rows
        // outside the body, so the body covers the inner 2 rows and only 2 stick out. Drawing them
        // after the body would paint over it.
        l.Rect(ruedaDelanteraX, oy - 2, ruedaLargo, ruedaAlto + 1, contorno);
        l.Rect(ruedaDelanteraX, oy + lienzoAlto - 2, ruedaLargo, ruedaAlto + 1, contorno);
        l.Rect(ruedaTraseraX, oy - 2, ruedaLargo, ruedaAlto + 1, contorno);
        l.Rect(ruedaTraseraX, oy + lienzoAlto - 2, ruedaLargo, ruedaAlto + 1, contorno);

        // Deportivo gets the roundest corners (7), Furgon the squarest (3), and everything else 5.
        int esquinaRadio = carroceria == Carroceria.Deportivo ? 7 : (carroceria == Carroceria.Furgon ? 3 : 5);
        l.RectRedondo(ox, oy, lienzoAncho, lienzoAlto, esquinaRadio, color);
        l.Rect(ox + 4, oy + lienzoAlto - 4, lienzoAncho - 8, 1, Claro(color, 0.3f)); // luz arriba.
        l.Rect(ox + 4, oy + 2, lienzoAncho - 8, 1, Oscuro(color, 0.78f)); // sombra abajo.

        Color vidrioBorde = Oscuro(color, 0.86f);
        switch (carroceria)
        {
            case Carroceria.Pickup:
                int cabinaAncho = 24;
                int cabinaX = ox + lienzoAncho - cabinaAncho - 8;
                l.Rect(cabinaX + 6, oy + 4, 4, lienzoAlto - 8, vidrio); // parabrisas.
                l.RectRedondo(cabinaX - 4, oy + 4, 11, lienzoAlto - 8, 2, vidrioBorde);
                l.Rect(cabinaX - 6, oy + 4, 2, lienzoAlto - 8, vidrioOscuro); // luneta trasera.
                // caja de carga detrás de la cabina.
                int cargaAncho = cabinaX - (ox + 3) - 8;
                l.Rect(ox + 3, oy + 3, cargaAncho, lienzoAlto - 6, Oscuro(color, 0.55f));
                l.Rect(ox + 3, oy + 3, cargaAncho, 1, Oscuro(color, 0.4f));
                l.Rect(ox + 3, oy + lienzoAlto - 4, cargaAncho, 1, Oscuro(color, 0.4f));
                break;
            case Carroceria.Furgon:
                l.Rect(ox + lienzoAncho - 12, oy + 4, 4, lienzoAlto - 8, vidrio);
                l.Rect(ox + 5, oy + 4, lienzoAncho - 18, lienzoAlto - 8, vidrioBorde);
                // costillas verticales del furgón.
                for (int x = ox + 10; x < ox + lienzoAncho - 16; x += 6)
                {
                    l.Rect(x, oy + 5, 1, lienzoAlto - 10, Oscuro(color, 0.72f));
                }
                break;
            case Carroceria.Deportivo:
                l.Rect(ox + lienzoAncho - 22, oy + 5, 5, lienzoAlto - 10, vidrio); // parabrisas.
                l.RectRedondo(ox + 18, oy + 5, lienzoAncho - 41, lienzoAlto - 10, 3, vidrioBorde);
                l.Rect(ox + 16, oy + 5, 2, lienzoAlto - 10, vidrioOscuro); // luneta trasera.
                // dos bandas horizontales a lo largo del capó (el guiño de "rayas de carrera").
                Color banda = Claro(color, 0.85f);
                // For the 24 px sports body, mitad = oy + 12. The stripes cover rows
                // mitad-3..mitad-2 and mitad+1..mitad+2, leaving a 2-row gap.
                int mitad = oy + lienzoAlto / 2;
                l.Rect(ox + 1, mitad - 3, lienzoAncho - 2, 2, banda);
                l.Rect(ox + 1, mitad + 1, lienzoAncho - 2, 2, banda);
                break;
            case Carroceria.Suv:
                l.Rect(ox + lienzoAncho - 15, oy + 4, 4, lienzoAlto - 8, vidrio);
                l.RectRedondo(ox + 10, oy + 4, lienzoAncho - 25, lienzoAlto - 8, 3, vidrioBorde);
                l.Rect(ox + 7, oy + 4, 3, lienzoAlto - 8, vidrioOscuro);
                // techo/guarnición más oscura arriba y abajo de las ventanas.
                l.Rect(ox + 12, oy + 6, lienzoAncho - 29, 1, new Color(0.25f, 0.25f, 0.27f));
                l.Rect(ox + 12, oy + lienzoAlto - 7, lienzoAncho - 29, 1, new Color(0.25f, 0.25f, 0.27f));
                break;
            // Compacto has no case of its own, so it lands here and takes the non-sedan values 15
            // and 11.
            default: // Sedán y el resto comparten la misma arquitectura simple; fuera del sedán el capó queda más largo y la cabina más atrasada.
                int capotadoAncho = carroceria == Carroceria.Sedan ? 12 : 15;
                int cabinaCorreccion = carroceria == Carroceria.Sedan ? 7 : 11;
                l.Rect(ox + lienzoAncho - capotadoAncho - 4, oy + 4, 4, lienzoAlto - 8, vidrio);
                l.RectRedondo(ox + cabinaCorreccion + 3, oy + 4, lienzoAncho - capotadoAncho - cabinaCorreccion - 7, lienzoAlto - 8, 3, vidrioBorde);
                l.Rect(ox + cabinaCorreccion, oy + 4, 3, lienzoAlto - 8, vidrioOscuro);
                break;
        }

        // focos delanteros (a la derecha, hacia donde mira) y faros traseros (izquierda).
        l.Rect(ox + lienzoAncho - 2, oy + 3, 2, 4, faro);
        l.Rect(ox + lienzoAncho - 2, oy + lienzoAlto - 7, 2, 4, faro);
        l.Rect(ox, oy + 3, 2, 4, ojo);
        l.Rect(ox, oy + lienzoAlto - 7, 2, 4, ojo);

        // This must run last. It only colors empty pixels that touch painted ones, and the canvas
        // margin leaves room for that ring.
        l.Contornear(new Color(0.05f, 0.05f, 0.06f));
        Sprite s = l.ASprite(new Vector2(0.5f, 0.5f));
        cache[clave] = s;
        return s;
    }

    /// <summary>Persona simple vista desde arriba (cabeza + torso), mirando hacia la derecha.</summary>
    public static Sprite Persona(Color ropa, Color piel, Color pelo, bool conCorbata)
    {
        // Each hex part is a fixed 6 characters, and the bool adds "True" or "False", so different
        // inputs never produce the same key.
        string clave = "clasico_persona_" + ColorUtility.ToHtmlStringRGB(ropa) + ColorUtility.ToHtmlStringRGB(piel) + ColorUtility.ToHtmlStringRGB(pelo) + conCorbata;
        if (cache.TryGetValue(clave, out Sprite reutilizado)) return reutilizado;

        var l = new Lienzo(24, 24);
        // Torso: elipse (base del cuerpo).
        l.Elipse(11, 12, 6, 10, ropa);
        l.Elipse(11, 12, 5, 9, Claro(ropa, 0.12f));
        // Hombros apenas asomados a los costados.
        l.Elipse(12, 3, 3, 2, piel);
        l.Elipse(12, 21, 3, 2, piel);
        // Corbata (frente del torso, hacia la derecha de la sprite = hacia donde mira).
        if (conCorbata)
        {
            l.Rect(15, 11, 3, 2, new Color(0.72f, 0.12f, 0.14f));
        }
        // Cabeza sobre el torso, mirando hacia la derecha.
        l.Circulo(12, 12, 5, piel);
        // The hair is drawn after the head and centered 2 px behind it, so it covers the back of
        // the face while the nose side stays skin.
        l.Elipse(10, 12, 4, 5, pelo); // pelo al fondo de la cabeza.
        l.Punto(17, 12, Oscuro(piel, 0.78f)); // nariz asomándose por delante.
        l.Contornear(new Color(0.06f, 0.05f, 0.05f));

        Sprite s = l.ASprite(new Vector2(0.5f, 0.5f));
        cache[clave] = s;
        return s;
    }

    /// <summary>Teléfono del Modo Clásico, pintado a código. Se pinta una sola vez y se reutiliza.</summary>
    public static Sprite Telefono()
    {
        // Unity's overloaded == also treats a destroyed sprite as null, so in that case it is
        // painted again.
        if (telefonoGuardado != null) return telefonoGuardado;

        var textura = new Texture2D(22, 22, TextureFormat.RGBA32, false);
        textura.filterMode = FilterMode.Point;
        var p = new Color32[22 * 22];
        Color32 borde = new Color(0.12f, 0.12f, 0.14f);
        Color32 cuerpo = new Color(0.82f, 0.18f, 0.16f);
        Color32 detalle = new Color(0.85f, 0.85f, 0.85f);
        // Row 0 is the bottom of the texture. The red band (rows 15-20) is painted after the dark
        // block (rows 2-17), so it overwrites rows 15-17.
        for (int y = 2; y < 18; y++)
        {
            for (int x = 3; x < 19; x++)
            {
                p[y * 22 + x] = borde;
            }
        }
        for (int y = 15; y < 21; y++)
        {
            for (int x = 1; x < 21; x++)
            {
                p[y * 22 + x] = cuerpo; // franja roja.
            }
        }
        // The marks land at x = 6, 10, 14 (each 2 px wide) and y = 4, 7, 10.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                int pospX = 6 + j * 4;
                int pospY = 4 + i * 3;
                p[pospY * 22 + pospX] = detalle; // marcas del teclado mínimo.
                p[pospY * 22 + pospX + 1] = detalle;
            }
        }
        textura.SetPixels32(p);
        textura.Apply();
        // At 32 px per unit, the 22 px texture is about 0.69u wide.
        telefonoGuardado = Sprite.Create(textura, new Rect(0, 0, 22, 22), new Vector2(0.5f, 0.5f), PixelesPorUnidad);
        return telefonoGuardado;
    }

    /// <summary>Pincel mínimo: rectángulos, círculos, elipses y rect redondeado con esquinas
    /// suaves. Se usa en vez de pintar los píxeles a mano, así los sprites son legibles.</summary>
    private class Lienzo
    {
        public readonly int ancho;
        public readonly int alto;
        private readonly Color32[] pixeles;

        public Lienzo(int ancho, int alto)
        {
            this.ancho = ancho;
            this.alto = alto;
            pixeles = new Color32[ancho * alto];
        }

        public void Punto(int x, int y, Color color)
        {
            // Out-of-bounds writes are dropped silently, so shapes may extend past the canvas
            // edge.
            if (x < 0 || y < 0 || x >= ancho || y >= alto)
            {
                return;
            }
            pixeles[y * ancho + x] = color;
        }

        public Color Leer(int x, int y)
        {
            if (x < 0 || y < 0 || x >= ancho || y >= alto)
            {
                return Color.clear;
            }
            return pixeles[y * ancho + x];
        }

        public void Rect(int x, int y, int w, int h, Color color)
        {
            // If w or h is zero or negative, nothing is drawn.
            for (int j = y; j < y + h; j++)
            {
                for (int i = x; i < x + w; i++)
                {
                    Punto(i, j, color);
                }
            }
        }

        /// <summary>Rectángulo con esquinas redondeadas suaves (radio en píxeles).</summary>
        public void RectRedondo(int x, int y, int w, int h, int radio, Color color)
        {
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    // dx and dy are how far the pixel sits past the square inset by radio at each
                    // corner. Away from the corners both are 0, so the pixel is always filled.
                    // With radio 5 and w 58, i = 0 gives dx = 5, and i from 5 to 52 gives 0.
                    int dx = Mathf.Max(0, Mathf.Max(radio - i, i - (w - 1 - radio)));
                    int dy = Mathf.Max(0, Mathf.Max(radio - j, j - (h - 1 - radio)));
                    if (dx * dx + dy * dy <= radio * radio)
                    {
                        Punto(x + i, y + j, color);
                    }
                }
            }
        }

        public void Circulo(int cx, int cy, int radio, Color color)
        {
            for (int y = -radio; y <= radio; y++)
            {
                for (int x = -radio; x <= radio; x++)
                {
                    if (x * x + y * y <= radio * radio)
                    {
                        Punto(cx + x, cy + y, color);
                    }
                }
            }
        }

        public void Elipse(int cx, int cy, int rx, int ry, Color color)
        {
            for (int y = -ry; y <= ry; y++)
            {
                for (int x = -rx; x <= rx; x++)
                {
                    // Max(1, r) avoids dividing by zero. With a zero radius, only offset 0 is
                    // visited, so that axis collapses to a line.
                    float fx = (float)x / Mathf.Max(1, rx);
                    float fy = (float)y / Mathf.Max(1, ry);
                    if (fx * fx + fy * fy <= 1f)
                    {
                        Punto(cx + x, cy + y, color);
                    }
                }
            }
        }

        /// <summary>Pinta un borde alrededor de lo que ya se dibujó (pasada única sobre una copia).</summary>
        public void Contornear(Color color)
        {
            // Testing against the copy keeps outline pixels painted in this pass from counting as
            // filled. Without it, the border would spread across the whole canvas instead of
            // staying 1 px thick.
            Color32[] copia = (Color32[])pixeles.Clone();
            for (int y = 0; y < alto; y++)
            {
                for (int x = 0; x < ancho; x++)
                {
                    // Alpha 0 means empty, since a new Color32 array starts fully transparent and
                    // every color used here is opaque.
                    if (copia[y * ancho + x].a == 0)
                    {
                        bool adyacente = (x > 0 && copia[y * ancho + x - 1].a != 0)
                            || (x < ancho - 1 && copia[y * ancho + x + 1].a != 0)
                            || (y > 0 && copia[(y - 1) * ancho + x].a != 0)
                            || (y < alto - 1 && copia[(y + 1) * ancho + x].a != 0);
                        if (adyacente)
                        {
                            pixeles[y * ancho + x] = color;
                        }
                    }
                }
            }
        }

        public Sprite ASprite(Vector2 pivote)
        {
            var textura = new Texture2D(ancho, alto, TextureFormat.RGBA32, false);
            textura.filterMode = FilterMode.Point;
            textura.wrapMode = TextureWrapMode.Clamp; // Repeat desborda los colores en los bordes y mete una línea clara alrededor.
            textura.SetPixels32(pixeles);
            textura.Apply(false);
            // FullRect gives a plain quad over the whole texture rather than a mesh trimmed to the
            // opaque pixels.
            return Sprite.Create(textura, new Rect(0, 0, ancho, alto), pivote, PixelesPorUnidad, 0, SpriteMeshType.FullRect);
        }
    }
}

/// <summary>Pulso mínimo del teléfono-marca: una sacudida breve y un achicado rápido
/// que se apagan solos.</summary>
public class TelefonoMarca : MonoBehaviour
{
    private float pulso;

    public void Sonar()
    {
        pulso = 1f;
    }

    private void Update()
    {
        // The pulse falls at 5 per second, so a full pulse of 1 dies out in 0.2 s. Calling Sonar
        // again restarts it at 1.
        pulso = Mathf.MoveTowards(pulso, 0f, Time.deltaTime * 5f);
        // The shake is a 60 rad/s sine with a 12° amplitude that fades with the pulse. Once the
        // pulse reaches 0, the rotation is exactly 0.
        float rotacion = pulso > 0f ? Mathf.Sin(Time.time * 60f) * 12f * pulso : 0f;
        // Rotation and scale are overwritten every frame, so any other change to them on this
        // object does not last.
        transform.rotation = Quaternion.Euler(0f, 0f, rotacion);
        // The scale peaks at 1.18 when Sonar is called and returns to 1.
        float escala = 1f + pulso * 0.18f;
        transform.localScale = new Vector3(escala, escala, 1f);
    }
}
