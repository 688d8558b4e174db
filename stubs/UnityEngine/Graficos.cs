// Stand-in simple del motor Unity (no es Unity): texturas con píxeles de verdad, sprites, la cámara
// ortográfica y la pantalla. No dibuja el mundo: Camera.Render solo pinta el color de fondo.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum SpriteMeshType { FullRect }
    public enum TransparencySortMode { Default, CustomAxis }

    /// <summary>Píxeles RGBA32 con la fila 0 abajo, como en Unity.</summary>
    public class Texture2D : Object
    {
        internal readonly Color32[] pixeles;

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The format and mipChain arguments are ignored here; in Unity a true mipChain gives the
        /// texture mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixeles = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixeles[y * width + x] = color;
        }

        public void SetPixels(Color[] colores)
        {
            for (int i = 0; i < pixeles.Length; i++) pixeles[i] = colores[i];
        }

        public void SetPixels32(Color32[] colores) => Array.Copy(colores, pixeles, pixeles.Length);

        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var colores = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    colores[j * blockWidth + i] = pixeles[(y + j) * width + x + i];
            return colores;
        }

        public Color32[] GetPixels32() => (Color32[])pixeles.Clone();

        /// <summary>
        /// Apply does nothing in this stub because the pixel array is read directly; in Unity it
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copia un rectángulo de RenderTexture.active a (destX, destY).</summary>
        public void ReadPixels(Rect fuente, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            // With no active render texture nothing is copied here, unlike Unity, which then reads
            // from the screen.
            if (rt == null) return;
            for (int j = 0; j < (int)fuente.height; j++)
                for (int i = 0; i < (int)fuente.width; i++)
                {
                    int sx = (int)fuente.x + i, sy = (int)fuente.y + j, dx = destX + i, dy = destY + j;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                        pixeles[dy * width + dx] = rt.pixeles[sy * rt.width + sx];
                }
        }

        /// <summary>PNG con la fila de arriba primero (la codificación es de StbImageWriteSharp).</summary>
        public byte[] EncodeToPNG()
        {
            var datos = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixeles[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    datos[i] = c.r; datos[i + 1] = c.g; datos[i + 2] = c.b; datos[i + 3] = c.a;
                }
            using var salida = new MemoryStream();
            // Un solo filtro y poca búsqueda: el trailer escribe un PNG por cuadro.
            StbImageWrite.stbi_write_force_png_filter = 1;
            StbImageWrite.stbi_write_png_compression_level = 1;
            new ImageWriter().WritePng(datos, width, height, ColorComponents.RedGreenBlueAlpha, salida);
            return salida.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        internal Vector2 pivote;           // de 0 a 1 sobre el rectángulo
        internal float pixelesPorUnidad;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, textureRect = rect, pivote = pivot, pixelesPorUnidad = pixelsPerUnit };
        /// <summary>
        /// extrude and meshType are dropped here; in Unity they shape the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit);
    }

    /// <summary>Guarda lo que se le pone; nada se dibuja en el mundo.</summary>
    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
        public bool flipX { get; set; }
    }

    public class RenderTexture : Object
    {
        internal readonly Color32[] pixeles;

        public int width { get; }
        public int height { get; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            pixeles = new Color32[width * height];
        }

        /// <summary>
        /// Release frees nothing in this stub; in Unity it frees the render texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f);
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>La primera cámara viva.</summary>
        public static Camera main
        {
            get
            {
                // Any enabled camera qualifies here, unlike Unity, whose Camera.main only returns
                // a camera tagged MainCamera.
                foreach (Camera c in Motor.Vivos<Camera>())
                    if (c.enabled) return c;
                return null;
            }
        }

        float AnchoPixeles => targetTexture != null ? targetTexture.width : Screen.width;
        float AltoPixeles => targetTexture != null ? targetTexture.height : Screen.height;
        float UnidadesPorPixel => 2f * orthographicSize / AltoPixeles;

        /// <summary>No hay mundo que dibujar: llena el destino con el color de fondo.</summary>
        public void Render()
        {
            if (targetTexture != null) Array.Fill(targetTexture.pixeles, (Color32)backgroundColor);
        }

        /// <summary>Pantalla (origen abajo a la izquierda, z = distancia) a mundo.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Camera rotation and the orthographic flag are not consulted, so the mapping is
            // always an unrotated orthographic one; Unity uses a perspective projection when
            // orthographic is false.
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - AnchoPixeles / 2f) * UnidadesPorPixel,
                               c.y + (p.y - AltoPixeles / 2f) * UnidadesPorPixel, c.z + p.z);
        }

        /// <summary>Mundo a pantalla: origen abajo a la izquierda, z = distancia delante de la cámara.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            // The same unrotated orthographic mapping as ScreenToWorldPoint, whatever orthographic
            // holds.
            Vector3 c = transform.position;
            return new Vector3(AnchoPixeles / 2f + (p.x - c.x) / UnidadesPorPixel,
                               AltoPixeles / 2f + (p.y - c.y) / UnidadesPorPixel, p.z - c.z);
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;

        /// <summary>Queda guardada con las preferencias, como la guarda el reproductor de Unity.</summary>
        public static bool fullScreen
        {
            get => PlayerPrefs.GetInt("pantalla_completa", 0) == 1;
            set { PlayerPrefs.SetInt("pantalla_completa", value ? 1 : 0); PlayerPrefs.Save(); }
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Escribe la pantalla como PNG después del OnGUI de este cuadro.</summary>
        public static void CaptureScreenshot(string filename) => Pantalla.pendientes.Add(filename);
    }

    /// <summary>
    /// La pantalla: lo que GUI.DrawTexture pintó en el cuadro, sobre el color de fondo de la cámara.
    /// Se compone recién cuando alguien la mira (una captura, una prueba).
    /// </summary>
    public static class Pantalla
    {
        struct Pintada
        {
            public Texture2D textura;
            public Rect destino;    // en píxeles de pantalla, origen arriba a la izquierda
            public Rect recorte;
            public Color tinte;
        }

        static readonly List<Pintada> pintadas = new List<Pintada>();
        internal static readonly List<string> pendientes = new List<string>();
        static Color fondo = Color.black;

        internal static void Reiniciar()
        {
            pintadas.Clear();
            pendientes.Clear();
            fondo = Color.black;
        }

        internal static void Limpiar()
        {
            pintadas.Clear();
            Camera camara = Camera.main;
            fondo = camara != null ? camara.backgroundColor : Color.black;
        }

        internal static void Pintar(Texture2D textura, Rect destino, Rect recorte, Color tinte) =>
            pintadas.Add(new Pintada { textura = textura, destino = destino, recorte = recorte, tinte = tinte });

        internal static void CapturarPendiente()
        {
            if (pendientes.Count == 0) return;
            byte[] png = Componer().EncodeToPNG();
            foreach (string ruta in pendientes) File.WriteAllBytes(ruta, png);
            pendientes.Clear();
        }

        /// <summary>La pantalla del último cuadro, de Screen.width x Screen.height.</summary>
        public static Texture2D Componer()
        {
            int ancho = Screen.width, alto = Screen.height;
            var pantalla = new Texture2D(ancho, alto, TextureFormat.RGBA32, false);
            Color fondoOpaco = fondo;
            fondoOpaco.a = 1f;
            Array.Fill(pantalla.pixeles, (Color32)fondoOpaco);
            foreach (Pintada p in pintadas)
            {
                if (p.textura == null || p.destino.width <= 0f || p.destino.height <= 0f) continue;
                Rect zona = Rect.Interseccion(Rect.Interseccion(p.destino, p.recorte), new Rect(0, 0, ancho, alto));
                int x0 = (int)Math.Ceiling(zona.xMin - 0.5f), x1 = (int)Math.Ceiling(zona.xMax - 0.5f);
                int y0 = (int)Math.Ceiling(zona.yMin - 0.5f), y1 = (int)Math.Ceiling(zona.yMax - 0.5f);
                Texture2D t = p.textura;
                for (int y = y0; y < y1; y++)
                {
                    int fila = t.height - 1 - Math.Min(t.height - 1, (int)((y + 0.5f - p.destino.y) / p.destino.height * t.height));
                    int filaPantalla = (alto - 1 - y) * ancho;
                    for (int x = x0; x < x1; x++)
                    {
                        int columna = Math.Min(t.width - 1, (int)((x + 0.5f - p.destino.x) / p.destino.width * t.width));
                        Color c = (Color)t.pixeles[fila * t.width + columna] * p.tinte;
                        if (c.a <= 0f) continue;
                        Color detras = pantalla.pixeles[filaPantalla + x];
                        Color mezcla = c * c.a + detras * (1f - c.a);
                        mezcla.a = c.a + detras.a * (1f - c.a);
                        pantalla.pixeles[filaPantalla + x] = mezcla;
                    }
                }
            }
            return pantalla;
        }
    }
}
