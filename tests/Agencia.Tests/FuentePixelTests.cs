/*
 * Renders text with the pixel font into textures and checks their size, where accents sit, how
 * advance widths add up, and the vertical colour gradient. A flat style with a red top, a blue
 * bottom and no outline or shadow makes every inked pixel show only the gradient.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FuentePixelTests
{
    static readonly Color Rojo = new Color(1f, 0f, 0f), Azul = new Color(0f, 0f, 1f);

    static FuentePixel.Estilo Plano() => new FuentePixel.Estilo { arriba = Rojo, abajo = Azul, contorno = Color.clear, sombra = Color.clear };

    // Fila contada desde arriba, como se lee la letra.
    static bool HayTinta(Texture2D t, int filaDesdeArriba) =>
        t.GetPixels(0, t.height - 1 - filaDesdeArriba, t.width, 1).Any(c => c.a > 0f);

    [Fact]
    public void ElTamanoSaleDelAnchoYDeMargenesIguales()
    {
        var estilo = Plano();
        estilo.grosorContorno = 1;
        estilo.sombraX = 2;
        estilo.sombraY = 1;
        // With the outline and both shadow offsets set, width and height each grow by the same 6
        // pixels. At scale 2 a glyph is 9 × 2 = 18 rows tall, so the height is 18 + 6.
        Texture2D conMargen = FuentePixel.Renderizar("AB", 2, estilo);
        Assert.Equal(FuentePixel.Ancho("AB", 2) + 6, conMargen.width);
        Assert.Equal(9 * 2 + 6, conMargen.height);

        Texture2D sinMargen = FuentePixel.Renderizar("AB", 2, Plano());
        Assert.Equal(FuentePixel.Ancho("AB", 2), sinMargen.width);
        Assert.Equal(18, sinMargen.height);
        // GetPixels starts at the bottom row, so index (height − 1) × width is the top-left pixel,
        // which stays clear when there is no margin.
        Assert.Equal(Color.clear, sinMargen.GetPixels()[(sinMargen.height - 1) * sinMargen.width]);
    }

    [Fact]
    public void LosAcentosVanEnLasDosFilasDeArriba()
    {
        Texture2D a = FuentePixel.Renderizar("A", 1, Plano());
        Assert.False(HayTinta(a, 0) || HayTinta(a, 1));
        // At scale 1 a glyph has 9 rows and the top two are kept for accents. A plain A therefore
        // inks rows 2 to 8, while Á also reaches rows 0 and 1.
        Assert.True(Enumerable.Range(2, 7).All(f => HayTinta(a, f)));

        Texture2D conAcento = FuentePixel.Renderizar("Á", 1, Plano());
        Assert.True(HayTinta(conAcento, 0) && HayTinta(conAcento, 1));
    }

    [Fact]
    public void ElAnchoSumaComoLoUsaElTrailer()
    {
        const string palabra = "CREA TU PROPIA";
        for (int i = 1; i < palabra.Length; i++)
        {
            string c = palabra[i].ToString();
            // The last character starts at the full width minus its own width. That point must
            // equal the width of the preceding prefix plus a fixed 3 at scale 3, so widths add up
            // one character at a time.
            int empieza = FuentePixel.Ancho(palabra.Substring(0, i + 1), 3) - FuentePixel.Ancho(c, 3);
            Assert.Equal(FuentePixel.Ancho(palabra.Substring(0, i), 3) + 3, empieza);
        }
        // A question mark is measured as wide as a space.
        Assert.Equal(FuentePixel.Ancho(" ", 1), FuentePixel.Ancho("?", 1));
    }

    [Fact]
    public void ElDegradeVaDeArribaAAbajo()
    {
        Texture2D i = FuentePixel.Renderizar("I", 1, Plano());
        Color[] p = i.GetPixels();
        // Row 2 from the top is the first inked row of I, read through the bottom-origin pixel
        // array. Index 0 is the bottom-left pixel, on the last inked row.
        Color primera = p[(i.height - 1 - 2) * i.width], ultima = p[0];
        Assert.True(primera.r > 0.99f && primera.b < 0.01f);
        Assert.True(ultima.b > 0.99f && ultima.r < 0.01f);
    }
}
