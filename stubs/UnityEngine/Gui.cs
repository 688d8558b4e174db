// Stand-in simple del motor Unity (no es Unity): la GUI de modo inmediato. Los Label, Button y Box
// no se rasterizan: se anotan con su texto y su rectángulo en pantalla. DrawTexture sí pinta.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { Repaint }
    public enum FontStyle { Normal, Bold, Italic }
    public enum TextAnchor { UpperLeft, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow }
    public enum ScaleMode { StretchToFill, ScaleToFit }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text) { this.text = text; }

        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);

        public GUIStyle() { }

        public GUIStyle(GUIStyle otro)
        {
            GUIStyleState Copia(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };
            normal = Copia(otro.normal);
            hover = Copia(otro.hover);
            active = Copia(otro.active);
            focused = Copia(otro.focused);
            fontSize = otro.fontSize;
            fontStyle = otro.fontStyle;
            wordWrap = otro.wordWrap;
            richText = otro.richText;
            alignment = otro.alignment;
            clipping = otro.clipping;
            border = otro.border;
            padding = otro.padding;
        }

        public static GUIStyle none => new GUIStyle();

        // Sin rasterizador: cada letra mide medio tamaño de letra y cada línea 1,25.
        float AnchoLetra => (fontSize > 0 ? fontSize : 13) * 0.5f;
        float AltoLinea => (fontSize > 0 ? fontSize : 13) * 1.25f;

        /// <summary>
        /// Here the width is the count of characters left after stripping tags, times half the font
        /// size, and padding is ignored, unlike Unity, which measures with the real font and adds
        /// padding; fontSize 20 and "HOLA" give 4 × 10 = 40 by 25.
        /// </summary>
        public Vector2 CalcSize(GUIContent contenido) =>
            new Vector2(GUI.SinEtiquetas(contenido.text).Length * AnchoLetra, AltoLinea);

        public float CalcHeight(GUIContent contenido, float ancho)
        {
            if (!wordWrap) return AltoLinea;
            int porLinea = Math.Max(1, (int)(ancho / AnchoLetra));
            int lineas = 0;
            foreach (string parrafo in GUI.SinEtiquetas(contenido.text).Split('\n'))
            {
                int largo = 0;
                lineas++;
                foreach (string palabra in parrafo.Split(' '))
                {
                    int sumado = largo == 0 ? palabra.Length : largo + 1 + palabra.Length;
                    if (sumado > porLinea && largo > 0) { lineas++; largo = palabra.Length; }
                    else largo = sumado;
                }
            }
            return lineas * AltoLinea;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } };
        public GUIStyle button = new GUIStyle { normal = { textColor = Color.white } };
    }

    public class Event
    {
        public static Event current { get; } = new Event();

        /// <summary>
        /// Here the type is always Repaint, unlike Unity, where OnGUI also runs for Layout, mouse
        /// and keyboard events, so code that checks the event type sees it change.
        /// </summary>
        public EventType type => EventType.Repaint;

        /// <summary>El ratón en el espacio de GUI: a través de GUI.matrix y de los grupos abiertos.</summary>
        public Vector2 mousePosition => GUI.AEspacioGui(Motor.raton);
    }

    public static class GUI
    {
        struct Marco
        {
            public Vector2 origen;   // en unidades de GUI
            public Rect recorte;     // en píxeles de pantalla
        }

        const float PasoRueda = 40f;

        static readonly Stack<Marco> marcos = new Stack<Marco>();

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }   // se guarda; los OnGUI corren en el orden en que se crearon
        public static bool enabled { get; set; } = true;   // apagado, los botones no responden

        static Marco Actual => marcos.Count > 0 ? marcos.Peek() : new Marco { recorte = new Rect(0, 0, Screen.width, Screen.height) };

        internal static void EmpezarCuadro()
        {
            Motor.dibujados.Clear();
            Pantalla.Limpiar();
        }

        internal static void AntesDeLlamar()
        {
            marcos.Clear();
            matrix = Matrix4x4.identity;
            color = Color.white;
            enabled = true;
        }

        internal static string SinEtiquetas(string texto) => Regex.Replace(texto ?? "", "<[^>]+>", "");

        internal static Vector2 AEspacioGui(Vector2 pantalla) => (Vector2)matrix.Deshacer(pantalla) - Actual.origen;

        static Rect APantalla(Rect r)
        {
            Vector2 origen = Actual.origen;
            Vector3 a = matrix.Aplicar(new Vector2(r.xMin, r.yMin) + origen);
            Vector3 b = matrix.Aplicar(new Vector2(r.xMax, r.yMax) + origen);
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        static bool RatonEn(Rect pantalla) => pantalla.Contains(Motor.raton) && Actual.recorte.Contains(Motor.raton);

        static void Anotar(string tipo, string texto, Rect r)
        {
            Rect visible = Rect.Interseccion(APantalla(r), Actual.recorte);
            if (visible.width <= 0f || visible.height <= 0f) return;
            Motor.dibujados.Add(new Dibujado { tipo = tipo, texto = SinEtiquetas(texto), rect = visible });
        }

        /// <summary>
        /// Here nothing is drawn and the style is ignored: the label is only recorded, clipped to
        /// the open groups, unlike Unity, which renders the text.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Anotar("label", text, position);

        public static void Box(Rect position, GUIContent content, GUIStyle style) => Anotar("box", content.text, position);

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        /// <summary>Verdadero en el cuadro de un clic izquierdo dentro del botón (y de los grupos abiertos), si GUI.enabled.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Anotar("button", content.text, position);
            // Here it is true in the frame of the press, unlike Unity's GUI.Button, which returns
            // true when the mouse is released over the button.
            return enabled && Motor.clicAhora && RatonEn(APantalla(position));
        }

        public static void DrawTexture(Rect position, Texture2D image) => DrawTexture(position, image, ScaleMode.StretchToFill);

        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode)
        {
            if (image == null) return;
            Rect destino = APantalla(position);
            if (scaleMode == ScaleMode.ScaleToFit && image.height > 0 && destino.height > 0f)
            {
                float aspecto = (float)image.width / image.height;
                if (aspecto > destino.width / destino.height)
                {
                    float alto = destino.width / aspecto;
                    destino = new Rect(destino.x, destino.y + (destino.height - alto) / 2f, destino.width, alto);
                }
                else
                {
                    float ancho = destino.height * aspecto;
                    destino = new Rect(destino.x + (destino.width - ancho) / 2f, destino.y, ancho, destino.height);
                }
            }
            Pantalla.Pintar(image, destino, Actual.recorte, color);
        }

        public static void BeginGroup(Rect position) =>
            marcos.Push(new Marco { origen = Actual.origen + new Vector2(position.x, position.y), recorte = Rect.Interseccion(Actual.recorte, APantalla(position)) });

        public static void EndGroup() => marcos.Pop();

        /// <summary>La rueda girada este cuadro sobre la vista la desplaza, sin salirse del contenido.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Rect enPantalla = APantalla(position);
            if (Motor.rueda != 0 && RatonEn(enPantalla))
            {
                scrollPosition.y += Motor.rueda * PasoRueda;
                Motor.rueda = 0;
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
            marcos.Push(new Marco
            {
                origen = Actual.origen + new Vector2(position.x, position.y) - scrollPosition,
                recorte = Rect.Interseccion(Actual.recorte, enPantalla)
            });
            return scrollPosition;
        }

        public static void EndScrollView() => marcos.Pop();
    }
}
