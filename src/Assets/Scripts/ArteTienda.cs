/*
 * Renders the store-page and website art from a staged showroom scene, saves each image as a PNG
 * and then closes the application. Start reads the game instance and the output folder into two
 * fields, seeds Unity's random generator, hides the interface and stages the scene before starting
 * the Generar coroutine. Generar waits for the scene, then calls Fondo for camera captures,
 * Oscurecer and PegarLogo to darken them and lay the logo on top, Icono and Agrandar for drawn and
 * enlarged images, and Guardar to write every file. A final marker file is written only after all
 * images are saved.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Sesión desechable que genera el arte de la página de Steam, en todos los
/// tamaños que pide Steamworks, y el de la web del juego. Se cierra sola al terminar.
/// </summary>
public class ArteTienda : MonoBehaviour
{
    /// <summary>
    /// Set in Start. ArmarVitrina and Fondo rely on it, so both must run after Start has filled it.
    /// </summary>
    private Juego J;
    /// <summary>
    /// Root folder for every PNG that Guardar writes. It must be set, and the folder created,
    /// before the first Guardar.
    /// </summary>
    private string carpeta;

    void Start()
    {
        J = Juego.Instancia;
        // A fixed seed makes any draws from UnityEngine.Random after this point repeat in the same
        // order on every run.
        Random.InitState(77);
        // Argumento returns null when the flag is missing, which falls back to an "arte" folder
        // under persistentDataPath. In both cases a "tienda" subfolder is added to the path.
        carpeta = Path.Combine(Argumento("-salida") ?? Path.Combine(Application.persistentDataPath, "arte"), "tienda");
        Directory.CreateDirectory(carpeta);
        Directory.CreateDirectory(Path.Combine(carpeta, "web"));
        Interfaz interfaz = GetComponent<Interfaz>();
        // When the component is missing, capture goes ahead without touching the interface.
        if (interfaz != null)
            interfaz.ocultarTodo = true;
        // The showroom is staged before the coroutine starts, so the first capture already
        // contains the cars, clients and player.
        ArmarVitrina();
        StartCoroutine(Generar());
    }

    /// <summary>
    /// The loop stops one argument before the end, so a flag given as the last argument has no
    /// value and yields null. The first case-insensitive match wins.
    /// </summary>
    static string Argumento(string nombre)
    {
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
            if (string.Equals(args[i], nombre, System.StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        return null;
    }

    // Salón de soñar: el que todavía no tenés, con los autos recién lavados
    // y algunos clientes mirándolos, como si fuera el primer día.
    void ArmarVitrina()
    {
        J.FijarNivelMejora("salon", 5);
        (int, int)[] vitrina = { (11, 6), (9, 3), (10, 0), (8, 1), (7, 2), (5, 4), (3, 5), (6, 7) };
        // Each pair is (model index, color index), placed at lugar i. Its eight entries cover
        // places 0 to 7, matching Catalogo.LugaresMaximos. With preparacion 1, every car counts as
        // EstaImpecable and shows its shine in Auto.Update.
        for (int i = 0; i < vitrina.Length; i++)
            J.PonerAutoEn(new DatosAuto { modelo = vitrina[i].Item1, color = vitrina[i].Item2,
                estado = 0.95f, kilometros = 1000, preparacion = 1f, tieneFalla = false }, i);
        // These places must already hold cars from the loop above, because autosEnLugar is read by
        // index.
        int[] mirando = { 1, 2, 6 };
        foreach (int lugar in mirando)
        {
            Auto auto = J.autosEnLugar[lugar];
            // Each client stands 0.3 units to the right of its car and 1.45 units below it.
            Vector3 posicion = auto.transform.position + new Vector3(0.3f, -1.45f, 0f);
            J.TraerClientePara(auto, posicion);
        }
        J.jugador.transform.position = new Vector3(0f, 1.4f, 0f);
        J.jugador.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
    }

    IEnumerator Generar()
    {
        // Gives the staged scene 1.5 seconds of play time before the first capture.
        yield return new WaitForSeconds(1.5f);
        // The arguments are file name, pixel size, camera center, zoom factor, logo box as
        // fractions of the image measured from the top, and overall darkening.
        Capsula("header_capsule_920x430", 920, 430, new Vector2(0f, 1.6f), 2, new Rect(0.07f, 0.12f, 0.86f, 0.76f), 0.4f);
        Capsula("small_capsule_462x174", 462, 174, new Vector2(2.5f, 2f), 1, new Rect(0.04f, 0.06f, 0.92f, 0.88f), 0.55f);
        Capsula("main_capsule_1232x706", 1232, 706, new Vector2(0f, 1.2f), 2, new Rect(0.1f, 0.1f, 0.8f, 0.56f), 0.35f);
        Capsula("vertical_capsule_748x896", 748, 896, new Vector2(3.5f, 0.6f), 2, new Rect(0.05f, 0.05f, 0.9f, 0.4f), 0.35f);
        Capsula("library_capsule_600x900", 600, 900, new Vector2(3f, 0.6f), 2, new Rect(0.05f, 0.06f, 0.9f, 0.38f), 0.35f);
        // Same arguments as the header capsule, so this renders the same framing and logo again.
        Capsula("library_header_920x430", 920, 430, new Vector2(0f, 1.6f), 2, new Rect(0.07f, 0.12f, 0.86f, 0.76f), 0.4f);

        // With pixeles 4, orthographicSize is 1240 / 256 ≈ 4.84, so the image shows a wider area
        // of the world at a higher pixel density.
        Guardar(Fondo(3840, 1240, new Vector2(0f, 1.6f), 4), "library_hero_3840x1240");

        Texture2D pagina = Fondo(1438, 810, new Vector2(0f, 0.5f), 2);
        // extraBanda is 0, so only the flat 62% darkening applies and the band arguments have no
        // effect.
        Oscurecer(pagina, 0.62f, 0f, 0.5f, 1f);
        Guardar(pagina, "page_background_1438x810");

        // El logo solo, sobre fondo transparente.
        Texture2D marca = new Texture2D(1280, 720, TextureFormat.RGBA32, false);
        // An array of default Color32 values has all channels at zero, so the canvas starts fully
        // transparent. PegarLogo then blends the logo over nothing and copies its pixels
        // unchanged.
        marca.SetPixels32(new Color32[1280 * 720]);
        PegarLogo(marca, new Rect(0.05f, 0.1f, 0.9f, 0.8f));
        Guardar(marca, "library_logo_1280x720");
        Guardar(Icono(184), "community_icon_184x184");
        Guardar(Icono(256), "icono_256x256");

        // Fondos y logo por separado para la página web del juego.
        Guardar(Fondo(1920, 1080, new Vector2(0f, -0.3f), 2), "web/salon_1920x1080");
        // Both sizes frame the same area: 1080 / (64·2) and 2160 / (64·4) both give an
        // orthographicSize of 8.4375. The 4K version is the same view at double resolution.
        Guardar(Fondo(3840, 2160, new Vector2(0f, -0.3f), 4), "web/salon_3840x2160");
        Guardar(LogoSolo(14), "web/logo");
        Guardar(LogoSolo(6), "web/logo_chico");

        // Y los personajes, tal como se ven en el juego, para la landing.
        var autos = new (Carroceria, int, string)[]
        {
            (Carroceria.Deportivo, 0, "deportivo_rojo"), (Carroceria.Suv, 3, "suv_negro"),
            (Carroceria.Pickup, 2, "pickup_blanca"), (Carroceria.Sedan, 1, "sedan_azul"),
            (Carroceria.Compacto, 6, "compacto_amarillo"), (Carroceria.Furgon, 5, "furgon_verde"),
        };
        // Each tuple holds a body type, an index into Catalogo.ColoresAuto and a file suffix. The
        // sprite is scaled up 8 times with nearest-neighbour so its pixels stay sharp.
        foreach (var auto in autos)
            Guardar(Agrandar(Sprites.Auto(auto.Item1, Catalogo.ColoresAuto[auto.Item2]).texture, 8), "web/auto_" + auto.Item3);
        Guardar(Agrandar(Sprites.Persona(new Color(0.3f, 0.45f, 0.7f), new Color(0.96f, 0.82f, 0.68f), new Color(0.4f, 0.25f, 0.12f), false).texture, 8), "web/cliente");
        Guardar(Agrandar(Sprites.Persona(new Color(0.14f, 0.16f, 0.22f), new Color(0.92f, 0.76f, 0.6f), new Color(0.2f, 0.13f, 0.08f), true).texture, 8), "web/dueno");
        Guardar(Agrandar(Salon.SpriteTelefono().texture, 8), "web/telefono");

        // Written after every image, so the file's presence means all earlier Guardar calls
        // finished.
        File.WriteAllText(Path.Combine(carpeta, "listo.txt"), "ok");
        // Yields one frame before Application.Quit.
        yield return null;
        Application.Quit();
    }

    // Una foto del mundo con la cámara del juego, en el tamaño pedido; la
    // cámara vuelve después a donde estaba.
    Texture2D Fondo(int ancho, int alto, Vector2 centro, int pixeles)
    {
        // Renders once into a temporary RenderTexture and copies the result into a new Texture2D
        // that the caller owns. orthographicSize is half the visible height, so each world unit
        // spans 32·pixeles output pixels. For example, alto 430 with pixeles 2 gives a size of
        // about 3.36 and 64 pixels per unit.
        Camera camara = J.camara;
        var destino = new RenderTexture(ancho, alto, 24, RenderTextureFormat.ARGB32) { antiAliasing = 1 };
        Vector3 posicionAntes = camara.transform.position;
        float zoomAntes = camara.orthographicSize;
        camara.transform.position = new Vector3(centro.x, centro.y, -10f);
        camara.orthographicSize = alto / (64f * pixeles);
        camara.targetTexture = destino;
        // Called before every render, right before the frame is drawn.
        AnimadorPersona.AcomodarTodas();
        camara.Render();
        // ReadPixels reads from RenderTexture.active, so the target must be made active before the
        // copy. Apply then uploads the pixels.
        RenderTexture.active = destino;
        var imagen = new Texture2D(ancho, alto, TextureFormat.RGBA32, false);
        imagen.ReadPixels(new Rect(0, 0, ancho, alto), 0, 0);
        imagen.Apply();
        // Clearing targetTexture and active sends the camera back to the screen. Releasing and
        // destroying the temporary texture keeps repeated captures from piling up GPU memory.
        camara.targetTexture = null;
        RenderTexture.active = null;
        destino.Release();
        Object.Destroy(destino);
        camara.transform.position = posicionAntes;
        camara.orthographicSize = zoomAntes;
        return imagen;
    }

    void Capsula(string nombre, int ancho, int alto, Vector2 centro, int pixeles, Rect cajaLogo, float oscurecer)
    {
        Texture2D imagen = Fondo(ancho, alto, centro, pixeles);
        // Adds up to 45% extra darkening in a band centered on the logo box and 1.3 times as tall.
        // For the header capsule, the center is 0.12 + 0.76/2 = 0.5 and the band height is 0.988.
        Oscurecer(imagen, oscurecer, 0.45f, cajaLogo.center.y, cajaLogo.height * 1.3f);
        PegarLogo(imagen, cajaLogo);
        Guardar(imagen, nombre);
    }

    /// <summary>
    /// Multiplies RGB by one factor per row and keeps alpha. Row 0 is the bottom in Unity, so v
    /// runs from 0 at the top to 1 at the bottom, matching the top-down logo boxes. The band's
    /// extra strength falls off as 1 − d² and reaches zero at the band edge. Example: general 0.4
    /// at the band center gives 0.6·0.55 = 0.33, and outside the band it gives 0.6.
    /// </summary>
    static void Oscurecer(Texture2D imagen, float general, float extraBanda, float bandaCentro, float bandaAlto)
    {
        Color32[] pixeles = imagen.GetPixels32();
        int ancho = imagen.width;
        int alto = imagen.height;
        for (int y = 0; y < alto; y++)
        {
            float v = 1f - (y + 0.5f) / alto;
            // Max(0.001) avoids dividing by zero when bandaAlto is 0.
            float distancia = Mathf.Abs(v - bandaCentro) / Mathf.Max(0.001f, bandaAlto * 0.5f);
            float extra = extraBanda * Mathf.Clamp01(1f - distancia * distancia);
            float factor = (1f - general) * (1f - extra);
            for (int x = 0; x < ancho; x++)
            {
                int indice = y * ancho + x;
                Color32 c = pixeles[indice];
                // The byte cast truncates toward zero. A factor between 0 and 1 keeps each channel
                // within 0 to 255.
                pixeles[indice] = new Color32((byte)(c.r * factor), (byte)(c.g * factor), (byte)(c.b * factor), c.a);
            }
        }
        imagen.SetPixels32(pixeles);
        imagen.Apply();
    }

    // El logo del juego centrado sobre la caja, en el tamaño más grande que entre.
    static void PegarLogo(Texture2D imagen, Rect caja)
    {
        // Logo limits in pixels. For the header these are 0.86·920 ≈ 791 by 0.76·430 ≈ 327.
        int maximoAncho = Mathf.RoundToInt(caja.width * imagen.width);
        int maximoAlto = Mathf.RoundToInt(caja.height * imagen.height);
        // Scale 2 is kept as a fallback even if it doesn't fit. The loop then tries scales 3 to 40
        // and keeps the last one that fits, stopping at the first that is too wide or too tall.
        Texture2D logo = Logo.Generar(2);
        for (int escala = 3; escala <= 40; escala++)
        {
            Texture2D probado = Logo.Generar(escala);
            if (probado.width > maximoAncho || probado.height > maximoAlto)
                break;
            logo = probado;
        }
        int x0 = Mathf.RoundToInt(caja.center.x * imagen.width - logo.width / 2f);
        // y0 is the box center counted from the top. yAbajo is the logo's bottom row in Unity's
        // bottom-up rows. Example: a center of 215 on a 430-pixel image with a 100-pixel logo
        // gives 430 − 215 − 50 = 165.
        int y0 = Mathf.RoundToInt(caja.center.y * imagen.height);
        // Los pixeles nacen de arriba hacia abajo y Unity cuenta desde abajo.
        int yAbajo = imagen.height - y0 - logo.height / 2;
        Color32[] destino = imagen.GetPixels32();
        Color32[] origen = logo.GetPixels32();
        for (int y = 0; y < logo.height; y++)
        {
            int yd = yAbajo + y;
            // Rows and columns outside the image are skipped, so a logo wider than the image is
            // clipped instead of failing.
            if (yd < 0 || yd >= imagen.height)
                continue;
            for (int x = 0; x < logo.width; x++)
            {
                int xd = x0 + x;
                if (xd < 0 || xd >= imagen.width)
                    continue;
                Color32 pixel = origen[y * logo.width + x];
                if (pixel.a == 0)
                    continue;
                int indice = yd * imagen.width + xd;
                Color32 fondo = destino[indice];
                // Standard "over" blending. Output alpha is a + a2(1 − a), and colors are weighted
                // by their alphas, then divided by it. Over an opaque background, a = 0.5 gives a
                // 50/50 mix. Over a transparent one, a2 = 0 and the logo pixel is copied exactly.
                float a = pixel.a / 255f, a2 = fondo.a / 255f;
                float salida = a + a2 * (1f - a);
                if (salida <= 0f)
                    continue;
                destino[indice] = new Color32(
                    (byte)((pixel.r * a + fondo.r * a2 * (1f - a)) / salida),
                    (byte)((pixel.g * a + fondo.g * a2 * (1f - a)) / salida),
                    (byte)((pixel.b * a + fondo.b * a2 * (1f - a)) / salida),
                    (byte)(salida * 255f));
            }
        }
        imagen.SetPixels32(destino);
        imagen.Apply();
    }

    // Solo el logo, de borde a borde.
    static Texture2D LogoSolo(int escala)
    {
        // Copies the generated logo into a fresh RGBA32 texture of the same size.
        Texture2D logo = Logo.Generar(escala);
        var imagen = new Texture2D(logo.width, logo.height, TextureFormat.RGBA32, false);
        imagen.SetPixels32(logo.GetPixels32());
        imagen.Apply();
        return imagen;
    }

    /// <summary>
    /// Nearest-neighbour enlargement, where integer division maps each output pixel back to its
    /// source. With veces 8, output (17, 5) reads source (2, 0).
    /// </summary>
    static Texture2D Agrandar(Texture2D origen, int veces)
    {
        var imagen = new Texture2D(origen.width * veces, origen.height * veces, TextureFormat.RGBA32, false);
        Color32[] fuente = origen.GetPixels32();
        Color32[] pixeles = new Color32[imagen.width * imagen.height];
        for (int y = 0; y < imagen.height; y++)
            for (int x = 0; x < imagen.width; x++)
                pixeles[y * imagen.width + x] = fuente[(y / veces) * origen.width + x / veces];
        imagen.SetPixels32(pixeles);
        imagen.Apply();
        return imagen;
    }

    static Texture2D Icono(int lado)
    {
        // Pixels that are never written keep their zero default and stay transparent. This leaves
        // the corners cut by the rounding clear.
        Color32[] pixeles = new Color32[lado * lado];
        var dorado = (Color32)new Color(0.98f, 0.74f, 0.26f);
        var brillo = (Color32)new Color(1f, 0.88f, 0.48f);
        var borde = (Color32)new Color(0.16f, 0.08f, 0.04f);
        int grosor = Mathf.Max(2, lado / 24);
        int radio = lado / 6;
        for (int y = 0; y < lado; y++)
        {
            for (int x = 0; x < lado; x++)
            {
                // dx and dy are how far the pixel lies outside the inner square [radio, lado − 1 −
                // radio]. Pixels farther than radio from that square are outside the rounded
                // corner. For lado 184, grosor is 7 and radio is 30. For lado 256, they are 10 and
                // 42.
                int dx = Mathf.Max(0, Mathf.Max(radio - x, x - (lado - 1 - radio)));
                int dy = Mathf.Max(0, Mathf.Max(radio - y, y - (lado - 1 - radio)));
                float distancia = Mathf.Sqrt(dx * dx + dy * dy);
                if (distancia > radio)
                    continue;
                bool enBorde = distancia > radio - grosor || x < grosor || y < grosor ||
                               x >= lado - grosor || y >= lado - grosor;
                // Rows are bottom-up, so y > lado/2 puts the lighter color on the upper half.
                pixeles[y * lado + x] = enBorde ? borde : (y > lado / 2 ? brillo : dorado);
            }
        }
        var fondo = new Texture2D(lado, lado, TextureFormat.RGBA32, false);
        fondo.SetPixels32(pixeles);
        Texture2D auto = Sprites.Auto(Carroceria.Deportivo, Catalogo.ColoresAuto[0]).texture;
        // Largest whole scale that fits the car inside the border margin, never below 1.
        int escala = Mathf.Max(1, (lado - grosor * 4) / auto.width);
        Texture2D grande = Agrandar(auto, escala);
        int posX = (lado - grande.width) / 2;
        int posY = (lado - grande.height) / 2;
        Color32[] origen = grande.GetPixels32();
        for (int y = 0; y < grande.height; y++)
            for (int x = 0; x < grande.width; x++)
            {
                Color32 pixel = origen[y * grande.width + x];
                // Pixels under half alpha are dropped and the rest replace the background
                // outright, giving hard pixel edges.
                if (pixel.a < 128)
                    continue;
                int destinoX = posX + x, destinoY = posY + y;
                if (destinoX < 0 || destinoY < 0 || destinoX >= lado || destinoY >= lado)
                    continue;
                pixeles[destinoY * lado + destinoX] = pixel;
            }
        fondo.SetPixels32(pixeles);
        fondo.Apply();
        return fondo;
    }

    void Guardar(Texture2D imagen, string nombre)
    {
        string ruta = Path.Combine(carpeta, nombre + ".png");
        // Creating the file's own directory lets names with a subfolder, such as "web/…", be
        // saved. WriteAllBytes overwrites any earlier file with the same name.
        Directory.CreateDirectory(Path.GetDirectoryName(ruta));
        File.WriteAllBytes(ruta, imagen.EncodeToPNG());
    }
}
