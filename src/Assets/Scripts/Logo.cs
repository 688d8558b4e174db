using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// El logo del juego: una línea chica en blanco, otra grande en dorado y, debajo, el auto con una
/// barra dorada a cada lado. Se genera una vez por escala y queda guardado.
/// </summary>
public static class Logo
{
    /// <summary>
    /// One texture per clamped scale, never removed. The null check also catches a cached texture
    /// that was destroyed.
    /// </summary>
    static readonly Dictionary<int, Texture2D> cache = new Dictionary<int, Texture2D>();

    public const string Linea1 = "CREA TU PROPIA";
    public const string Linea2 = "AGENCIA DE VEHÍCULOS";

    public static Texture2D Generar(int escala)
    {
        // The smallest scale is 2. For example, scale 2 gives a top line at RoundToInt(1.24) = 1
        // and a car at 1.
        escala = Mathf.Max(2, escala);
        if (cache.TryGetValue(escala, out Texture2D cacheada) && cacheada != null) return cacheada;

        // The top line is drawn at about 62% of the scale, so scale 10 gives 6.
        int menor = Mathf.Max(1, Mathf.RoundToInt(escala * 0.62f));
        Texture2D lineaArriba = FuentePixel.Renderizar(Linea1, menor, FuentePixel.Estilo.Blanco(menor));
        Texture2D lineaAbajo = FuentePixel.Renderizar(Linea2, escala, FuentePixel.Estilo.Dorado(escala));
        // El auto, a la mitad de la escala del texto.
        Texture2D auto = SpritesClasicos.Auto(Carroceria.Deportivo, Catalogo.ColoresAuto[0]).texture;
        int escalaAuto = Mathf.Max(1, escala / 2);
        int anchoAuto = auto.width * escalaAuto;
        int altoAuto = auto.height * escalaAuto;
        int anchoTexto = Mathf.Max(lineaArriba.width, lineaAbajo.width);
        int margenBarra = escala;
        // The width comes from the text only. Any part of the car or bars that is wider is dropped
        // by the bounds checks in Pegar and the bar loop.
        int anchoTotal = anchoTexto, altoTotal = lineaArriba.height + lineaAbajo.height + altoAuto + margenBarra;

        Color[] pixeles = new Color[anchoTotal * altoTotal];

        // Pega un Texture2D (pixel art a escala entera) en el arreglo general.
        void Pegar(Texture2D pieza, int x0, int yArriba, int multiplicar)
        {
            Color[] c = pieza.GetPixels();
            int pw = pieza.width, ph = pieza.height;
            for (int y = 0; y < ph * multiplicar; y++)
                for (int x = 0; x < pw * multiplicar; x++)
                {
                    Color fuente = c[(y / multiplicar) * pw + (x / multiplicar)];
                    if (fuente.a <= 0f) continue;
                    int destinoX = x0 + x;
                    // yArriba counts down from the top, while pixel arrays start at the bottom
                    // row. Piece row y = 0, its bottom, lands at top offset yArriba +
                    // ph*multiplicar - 1.
                    int destinoY = altoTotal - 1 - (yArriba + (ph * multiplicar - 1 - y));
                    if (destinoX < 0 || destinoY < 0 || destinoX >= anchoTotal || destinoY >= altoTotal) continue;
                    Color detras = pixeles[destinoY * anchoTotal + destinoX];
                    // Mezcla alfa: lo de adelante sobre lo de atrás.
                    float a = fuente.a + detras.a * (1f - fuente.a);
                    // Straight-alpha "over" blend. The a > 0 test avoids dividing by zero when
                    // both pixels are empty.
                    Color mezcla = a > 0f ? (fuente * fuente.a + detras * detras.a * (1f - fuente.a)) / a : Color.clear;
                    mezcla.a = a;
                    pixeles[destinoY * anchoTotal + destinoX] = mezcla;
                }
        }

        int posY = 0;
        Pegar(lineaArriba, (anchoTotal - lineaArriba.width) / 2, posY, 1);
        // Moves down less than the full height, so the two lines overlap by `menor` pixels.
        posY += lineaArriba.height - menor; // la línea de arriba se monta un poco sobre la de abajo
        Pegar(lineaAbajo, (anchoTotal - lineaAbajo.width) / 2, posY, 1);
        posY += lineaAbajo.height + margenBarra / 2;

        int alturaBarra = Mathf.Max(2, escala / 2);
        int centroDelAuto = posY + altoAuto / 2;
        int yBarra = centroDelAuto - alturaBarra / 2;
        int anchoBarra = Mathf.RoundToInt(anchoTotal * 0.26f);
        int xAutoIzq = (anchoTotal - anchoAuto) / 2;

        // Barras de costado (borde negro + dorado).
        Color dorado = new Color(0.98f, 0.74f, 0.26f), negro = new Color(0.16f, 0.08f, 0.04f);
        for (int lado = 0; lado < 2; lado++)
        {
            // Each bar sits `escala` pixels away from the car's side. Its one-pixel border lies
            // just outside x0 .. x0 + anchoBarra.
            int x0 = lado == 0 ? xAutoIzq - anchoBarra - escala : xAutoIzq + anchoAuto + escala;
            for (int x = x0 - 1; x < x0 + anchoBarra + 1; x++)
                for (int y = yBarra - 1; y < yBarra + alturaBarra + 1; y++)
                {
                    bool borde = x == x0 - 1 || x == x0 + anchoBarra || y == yBarra - 1 || y == yBarra + alturaBarra;
                    int fila = altoTotal - 1 - y;
                    if (x < 0 || x >= anchoTotal || fila < 0 || fila >= altoTotal) continue;
                    // Bars overwrite without blending. They are drawn before the car so the car is
                    // blended on top of them.
                    pixeles[fila * anchoTotal + x] = borde ? negro : dorado;
                }
        }
        Pegar(auto, xAutoIzq, posY, escalaAuto);

        Texture2D textura = new Texture2D(anchoTotal, altoTotal, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        textura.SetPixels(pixeles);
        textura.Apply();
        // The two text textures were created in this call and are only needed for their pixels.
        Object.Destroy(lineaArriba);
        Object.Destroy(lineaAbajo);
        cache[escala] = textura;
        return textura;
    }
}
