/*
 * Draws the whole game overlay with Unity's immediate-mode GUI (OnGUI), on a virtual canvas 720
 * units tall that GUI.matrix scales to the real screen height, while the virtual width follows the
 * screen's aspect ratio. When Juego is in the menu, OnGUI draws only the floating texts and the
 * main menu; otherwise it draws world labels, the top bar, notices, haggling, hints, and the
 * auction or upgrades panel, then one modal overlay on top. Panels record their rectangles in
 * zonasOcupadas each pass, so OnGUI can tell Juego whether the mouse is over the interface. Update
 * handles Esc, B, M and R and switches the same panel, subMenu, confirmation and pause state that
 * OnGUI reads. Buttons also publish their last drawn rectangles in botones, keyed by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Todo lo que se ve encima del mundo: barra superior, avisos, clientes, autos,
/// regateo, subasta, mejoras, pausa y menú principal. Lo dibuja OnGUI.
///
/// Todo va sobre un alto de referencia de 720 y se escala solo; el ancho sale de la pantalla.
/// </summary>
public class Interfaz : MonoBehaviour
{
    /// <summary>
    /// Reference height of the virtual canvas. Every layout number in this class is in these units;
    /// at 1080 screen pixels the scale is 1080 / 720 = 1.5.
    /// </summary>
    private const float AltoVirtual = 720f;

    /// <summary>
    /// Screen pixels per virtual unit. OnGUI recomputes it on every pass before anything is drawn,
    /// and every screen-to-virtual conversion divides by it.
    /// </summary>
    private float escala = 1f;
    /// <summary>
    /// Virtual width changes with the aspect ratio: a 1920x1080 screen gives 1920 / 1.5 = 1280
    /// units, and a 4:3 screen gives fewer, so anything anchored right or centered uses this value
    /// instead of a constant.
    /// </summary>
    private float AnchoVirtual => Screen.width / escala;
    /// <summary>
    /// Shortcut to the game singleton. OnGUI and Update both return at once while it is null.
    /// </summary>
    private Juego J => Juego.Instancia;

    /// <summary>
    /// Only one of the two in-game panels can be open at a time; opening one replaces the other.
    /// </summary>
    private enum Panel { Ninguno, Subasta, Mejoras }
    private Panel panel = Panel.Ninguno;

    /// <summary>
    /// Main-menu sub-screen. The two confirmation states disable the menu buttons underneath, and
    /// Esc or "NO" on ConfirmarBorrar goes back to Opciones instead of closing everything.
    /// </summary>
    private enum SubMenu { Ninguno, ComoSeJuega, Opciones, ConfirmarNueva, ConfirmarBorrar }
    private SubMenu subMenu = SubMenu.Ninguno;

    private const string Version = "v0.1";

    // mensaje de error breve cuando no te alcanza la plata
    private string mensajeError;
    /// <summary>
    /// Time.time until which mensajeError is shown. Because Time.time stops while timeScale is 0,
    /// the countdown freezes during pause.
    /// </summary>
    private float mensajeErrorHasta;

    // confirmación antes de reintentar de cero
    private bool confirmandoReintento;

    /// <summary>
    /// Pause flag. Change it only through Pausar, so that Time.timeScale stays in step with it.
    /// </summary>
    private bool pausa;

    /// <summary>
    /// Scroll offset of the upgrades list. GUI.BeginScrollView writes it back each pass, and
    /// DesplazarMejoras can set it from outside.
    /// </summary>
    private Vector2 desplazamientoMejoras;
    private Vector2 origenScrollMejoras;   // dónde quedó dibujada la grilla el cuadro anterior
    /// <summary>
    /// Separate scroll offset for the "how to play" help, so it keeps its position apart from the
    /// upgrades list.
    /// </summary>
    private Vector2 desplazamientoAyuda;
    /// <summary>
    /// Rectangles of panels and buttons drawn this pass that should block clicks on the world.
    /// OnGUI clears the list at the start of each call and tests the mouse against it at the end.
    /// </summary>
    private readonly List<Rect> zonasOcupadas = new List<Rect>();

    // rectángulos de los botones por clave, tal como se dibujaron en el último cuadro
    public readonly Dictionary<string, Rect> botones = new Dictionary<string, Rect>();
    /// <summary>
    /// Cache of rendered pixel-font textures. The key includes the text, the pixel size and the
    /// style, so a change of screen height adds new entries instead of stretching old ones.
    /// </summary>
    private readonly Dictionary<string, Texture2D> titulosPixel = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Cursor fijo para capturas automáticas: si tiene valor, el menú lo usa en lugar del
    /// ratón para saber qué botón está encima. En el juego de verdad es null y se usa el ratón.
    /// </summary>
    public Vector2? cursorFalso = null;

    /// <summary>
    /// Styles built once by ArmarEstilos. The *Inicio variants are used only by the main-menu
    /// panels and the confirmation dialogs.
    /// </summary>
    private GUIStyle fondo, fondoOscuro, fondoGanga, texto, textoChico, textoGrande, textoTitulo,
                     textoCentrado, boton, botonVerde, botonApagado, botonInicio, botonVerdeInicio,
                     botonApagadoInicio;
    /// <summary>
    /// Set on the first ArmarEstilos call, so the styles and their textures are created only once
    /// per component.
    /// </summary>
    private bool estilosListos;

    /// <summary>Oculta toda la interfaz, para sacar capturas limpias.</summary>
    public bool ocultarTodo = false;

    // ==================================================================
    // estilos
    // ==================================================================
    private void ArmarEstilos()
    {
        // ArmarEstilos reads GUI.skin, which is available only inside OnGUI, so this guard lets it
        // be called at the top of every OnGUI pass at no cost.
        if (estilosListos) return;
        estilosListos = true;

        fondo = new GUIStyle { normal = { background = Sprites.Liso(new Color(0.08f, 0.09f, 0.12f, 0.9f)) } };
        fondoOscuro = new GUIStyle { normal = { background = Sprites.Liso(new Color(0.04f, 0.04f, 0.06f, 0.95f)) } };
        fondoGanga = new GUIStyle { normal = { background = Sprites.Liso(new Color(0.3f, 0.24f, 0.06f, 0.95f)) } };

        // Base text style. Rich text lets labels embed the <color> tags produced by Pintar.
        texto = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = true, richText = true };
        texto.normal.textColor = new Color(0.92f, 0.92f, 0.9f);
        textoChico = new GUIStyle(texto) { fontSize = 12 };
        textoGrande = new GUIStyle(texto) { fontSize = 22, fontStyle = FontStyle.Bold, wordWrap = false };
        textoTitulo = new GUIStyle(texto) { fontSize = 19, fontStyle = FontStyle.Bold };
        textoCentrado = new GUIStyle(texto) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
        // With Overflow clipping, text that is too long spills past its rectangle instead of being
        // cut.
        foreach (GUIStyle s in new[] { texto, textoChico, textoGrande, textoTitulo, textoCentrado })
            s.clipping = TextClipping.Overflow;   // nunca partir una palabra

        boton = new GUIStyle(GUI.skin.button) { fontSize = 15, fontStyle = FontStyle.Bold };
        boton.normal.background = Sprites.Liso(new Color(0.22f, 0.30f, 0.48f));
        boton.hover.background = Sprites.Liso(new Color(0.30f, 0.40f, 0.62f));
        boton.active.background = Sprites.Liso(new Color(0.16f, 0.22f, 0.36f));
        boton.normal.textColor = boton.hover.textColor = boton.active.textColor = Color.white;

        // botonVerde and botonApagado are copies of the flat boton and keep its font size and
        // weight.
        botonVerde = new GUIStyle(boton);
        botonVerde.normal.background = Sprites.Liso(new Color(0.18f, 0.5f, 0.24f));
        botonVerde.hover.background = Sprites.Liso(new Color(0.24f, 0.64f, 0.3f));
        botonVerde.active.background = Sprites.Liso(new Color(0.12f, 0.38f, 0.18f));

        botonApagado = new GUIStyle(boton);
        botonApagado.normal.background = botonApagado.hover.background = botonApagado.active.background = Sprites.Liso(new Color(0.25f, 0.25f, 0.27f));
        botonApagado.normal.textColor = botonApagado.hover.textColor = botonApagado.active.textColor = new Color(0.55f, 0.55f, 0.55f);

        // The *Inicio styles are copied here, before the pixel-framed replacements below, so menu
        // panels and dialogs keep these flat backgrounds.
        botonInicio = new GUIStyle(boton);
        botonVerdeInicio = new GUIStyle(botonVerde);
        botonApagadoInicio = new GUIStyle(botonApagado);

        // marco de pixeles: el gris estaba plano y sin borde
        const int borde = ArtePixelUI.BordeEtiqueta;
        // From here on, fondo, fondoOscuro, fondoGanga, boton, botonVerde and botonApagado are
        // reassigned to pixel-art frames. These final values are the ones used by the in-game UI.
        const int bordeMarco = ArtePixelUI.BordeMarco;
        // The border RectOffset makes GUI.Box nine-slice the texture, keeping the frame edges at
        // their drawn size while the middle stretches to fit any rectangle.
        fondo = new GUIStyle { normal = { background = ArtePixelUI.Etiqueta(new Color(0.09f, 0.10f, 0.15f, 0.94f), new Color(0.34f, 0.36f, 0.48f)) }, border = new RectOffset(borde, borde, borde, borde) };
        fondoOscuro = new GUIStyle { normal = { background = ArtePixelUI.Marco(new Color(0.08f, 0.08f, 0.13f, 0.97f), false) }, border = new RectOffset(bordeMarco, bordeMarco, bordeMarco, bordeMarco) };
        fondoGanga = new GUIStyle { normal = { background = ArtePixelUI.Marco(new Color(0.32f, 0.23f, 0.06f, 0.97f), true) }, border = new RectOffset(bordeMarco, bordeMarco, bordeMarco, bordeMarco) };
        boton = BotonPixel(new Color(0.24f, 0.36f, 0.64f), Color.white);
        botonVerde = BotonPixel(new Color(0.20f, 0.55f, 0.27f), Color.white);
        botonApagado = BotonPixel(new Color(0.30f, 0.30f, 0.35f), new Color(0.62f, 0.62f, 0.66f));
    }

    /// <summary>
    /// Builds a button style whose normal, hover and pressed states each get their own pixel-art
    /// texture from ArtePixelUI in the given color. The focused state reuses the normal one, and
    /// all states share the letter color.
    /// </summary>
    private GUIStyle BotonPixel(Color color, Color letra)
    {
        const int borde = ArtePixelUI.BordeBoton;
        GUIStyle s = new GUIStyle(GUI.skin.button) { fontSize = 15, fontStyle = FontStyle.Bold };
        s.normal.background = ArtePixelUI.Boton(color, ArtePixelUI.EstadoBoton.Normal);
        s.hover.background = ArtePixelUI.Boton(color, ArtePixelUI.EstadoBoton.Encima);
        s.active.background = ArtePixelUI.Boton(color, ArtePixelUI.EstadoBoton.Apretado);
        // Without this, a focused button would fall back to the skin's focused background and lose
        // the pixel look.
        s.focused.background = s.normal.background;
        s.normal.textColor = s.hover.textColor = s.focused.textColor = s.active.textColor = letra;
        s.border = new RectOffset(borde, borde, borde, borde);
        s.padding = new RectOffset(6, 6, 2, 6);
        return s;
    }

    /// <summary>
    /// Runs once per GUI event (layout, repaint, input), so everything here, including the cleared
    /// zonasOcupadas and the scale, is rebuilt on each call.
    /// </summary>
    private void OnGUI()
    {
        // ocultarTodo skips every drawing and also leaves J.ratonSobreInterfaz as it was.
        if (J == null || ocultarTodo) return;
        ArmarEstilos();
        escala = Screen.height / AltoVirtual;
        // Scales every following GUI call from virtual units to pixels. For example, a rectangle
        // at x = 100 lands at pixel 150 when escala is 1.5.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(escala, escala, 1f));
        zonasOcupadas.Clear();

        // en el menú no hay nada del mundo: solo los flotantes y el menú
        if (J.enMenu)
        {
            // In the menu the world is not clickable, so ratonSobreInterfaz is forced true instead
            // of being worked out from zonasOcupadas.
            DibujarFlotantes();
            DibujarMenu();
            J.ratonSobreInterfaz = true;
            return;
        }

        // lo que queda debajo de una capa (pausa, quiebra, confirmación, finales) no responde a los clics
        GUI.enabled = !(J.demoTerminada || J.festejoLeyenda || J.enQuiebra || confirmandoReintento || pausa);
        DibujarEtiquetasDelMundo();
        DibujarFlotantes();
        DibujarBarraSuperior();
        DibujarAvisos();
        DibujarRegateo();
        // modoGuion hides both the hint line and the retry button.
        if (!J.modoGuion) DibujarPista();

        // The panels are drawn after the bar and the notices, so they cover them where they
        // overlap.
        if (panel == Panel.Subasta) DibujarSubasta();
        if (panel == Panel.Mejoras) DibujarMejoras();
        if (!J.modoGuion) DibujarBotonReintentar();
        GUI.enabled = true;

        // The demo end screen is checked on its own. The legend, bankruptcy, retry confirmation
        // and pause screens form a chain where only the first true one is drawn, in that priority.
        if (J.demoTerminada) DibujarFinDemo();
        if (J.festejoLeyenda) DibujarFinalLeyenda();
        else if (J.enQuiebra) DibujarQuiebra();
        else if (confirmandoReintento) DibujarConfirmacionReintento();
        else if (pausa) DibujarPausa();

        // The error banner is drawn last, above any overlay, and only while its 2.5 s window is
        // open and there is text to show.
        if (Time.time < mensajeErrorHasta && !string.IsNullOrEmpty(mensajeError))
        {
            Rect z = new Rect(AnchoVirtual / 2f - 220f, 90f, 440f, 34f);
            GUI.Box(z, GUIContent.none, fondoOscuro);
            // A new style is built per draw so the red color does not leak into the shared
            // textoCentrado.
            GUIStyle err = new GUIStyle(textoCentrado);
            err.normal.textColor = Juego.ColorMalo;
            GUI.Label(z, mensajeError, err);
        }

        // avisar a Juego si el ratón está sobre un panel (para no mover al dueño a través)
        Vector2 raton = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) / escala;
        bool sobreAlgo = false;
        foreach (Rect r in zonasOcupadas) if (r.Contains(raton)) { sobreAlgo = true; break; }
        // Any modal overlay counts as "over the interface" even outside its box, so clicks never
        // reach the world while one is open.
        J.ratonSobreInterfaz = sobreAlgo || J.enQuiebra || J.demoTerminada || J.festejoLeyenda || confirmandoReintento || pausa;
    }

    /// <summary>
    /// Public read-only view of the current scale for other components.
    /// </summary>
    public float Escala => escala;

    public void AbrirSubasta() => panel = Panel.Subasta;
    public void AbrirMejoras() => panel = Panel.Mejoras;
    public void CerrarPaneles() => panel = Panel.Ninguno;
    /// <summary>
    /// Sets only the vertical scroll of the upgrades list. The horizontal part is always 0.
    /// </summary>
    public void DesplazarMejoras(float y) => desplazamientoMejoras = new Vector2(0, y);

    // ==================================================================
    // teclado (Esc, B, M, R)
    // ==================================================================
    private void Update()
    {
        // Reads the keyboard every frame. In modoGuion the in-game shortcuts are ignored, but the
        // menu still reacts to Esc.
        if (J == null) return;
        if (J.modoGuion && !J.enMenu) return;

        // En el menú: Esc cierra el submenú abierto.
        if (J.enMenu)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                subMenu = subMenu == SubMenu.ConfirmarBorrar ? SubMenu.Opciones : SubMenu.Ninguno;
            return;
        }

        // Esc peels one layer per press, in this order: open panel, retry confirmation, legend
        // screen, then pause. During bankruptcy or the demo end it toggles nothing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // quitarse las capas arriba antes de abrir la pausa, si no Esc pausa sin cerrar nada
            if (panel != Panel.Ninguno) { panel = Panel.Ninguno; return; }
            if (confirmandoReintento) { confirmandoReintento = false; return; }
            // Esc on the legend screen does the same as its "SEGUIR JUGANDO" button.
            if (J.festejoLeyenda) { J.SeguirDespuesDeLeyenda(); return; }
            if (!J.enQuiebra && !J.demoTerminada) Pausar(!pausa);
            return;
        }

        if (pausa) return;   // debajo de la pausa no hay nada que abrir

        // B and M toggle their panel. Pressing the key of the other panel switches straight to it,
        // because both share the single panel field.
        if (Input.GetKeyDown(KeyCode.B)) panel = panel == Panel.Subasta ? Panel.Ninguno : Panel.Subasta;
        if (Input.GetKeyDown(KeyCode.M)) panel = panel == Panel.Mejoras ? Panel.Ninguno : Panel.Mejoras;
        // R toggles the confirmation instead of retrying directly. It is ignored during
        // bankruptcy, which has its own retry button.
        if (Input.GetKeyDown(KeyCode.R) && !J.enQuiebra) confirmandoReintento = !confirmandoReintento;
    }

    /// <summary>
    /// Closes the confirmation and any panel before Juego restarts, so the new game does not start
    /// under leftover UI.
    /// </summary>
    private void Reintentar()
    {
        confirmandoReintento = false;
        panel = Panel.Ninguno;
        J.EmpezarDeNuevo();
    }

    /// <summary>
    /// Bottom-left shortcut that only opens the confirmation. It is registered with Ocupar so
    /// clicking it does not also move the owner.
    /// </summary>
    private void DibujarBotonReintentar()
    {
        if (J.enQuiebra) return;
        if (GUI.Button(Ocupar(new Rect(10f, AltoVirtual - 44f, 160f, 34f)), "REINTENTAR (R)", boton))
            confirmandoReintento = true;
    }

    /// <summary>
    /// Modal shown while confirmandoReintento is true. It is drawn after GUI.enabled is restored,
    /// so its buttons work while the game UI under it is disabled.
    /// </summary>
    private void DibujarConfirmacionReintento()
    {
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, 0.6f)));
        Rect c = new Rect(AnchoVirtual / 2f - 230f, 260f, 460f, 200f);
        GUI.Box(c, GUIContent.none, fondoOscuro);
        GUIStyle titulo = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleCenter };
        GUI.Label(new Rect(c.x, c.y + 18, c.width, 34), "¿Reintentar?", titulo);
        GUIStyle cuerpo = new GUIStyle(textoCentrado) { wordWrap = true };
        GUI.Label(new Rect(c.x + 24, c.y + 60, c.width - 48, 50),
                  "Se borra tu agencia y arrancás de cero con " + Catalogo.Plata(Catalogo.PlataInicial) + ".", cuerpo);
        if (GUI.Button(new Rect(c.x + 24, c.yMax - 62, 200, 42), "SÍ, DE NUEVO", botonVerde)) Reintentar();
        if (GUI.Button(new Rect(c.xMax - 224, c.yMax - 62, 200, 42), "NO (Esc)", boton)) confirmandoReintento = false;
    }

    /// <summary>
    /// Registers a rectangle as interface for this pass and returns it unchanged, so it can wrap a
    /// Rect where the Rect is used.
    /// </summary>
    private Rect Ocupar(Rect zona)
    {
        zonasOcupadas.Add(zona);
        return zona;
    }

    /// <summary>
    /// Shows a message for 2.5 s of game time. A new call replaces the text and restarts the timer.
    /// </summary>
    private void Error(string mensaje)
    {
        mensajeError = mensaje;
        mensajeErrorHasta = Time.time + 2.5f;
    }

    /// <summary>Pasa un punto del mundo a pantalla virtual. Devuelve false si está detrás de la cámara.</summary>
    private bool APantalla(Vector3 mundo, out Vector2 pantalla)
    {
        // The output is zeroed first, so callers get (0,0) on every false return.
        pantalla = Vector2.zero;
        if (J.camara == null) return false;
        Vector3 p = J.camara.WorldToScreenPoint(mundo);
        // WorldToScreenPoint gives a negative z for points behind the camera. Skipping them avoids
        // labels appearing mirrored on screen.
        if (p.z < 0) return false;
        // Same bottom-left to top-left flip and division by escala as the mouse conversion in
        // OnGUI.
        pantalla = new Vector2(p.x, Screen.height - p.y) / escala;
        return true;
    }

    private void Barra(Rect zona, float fraccion, Color color)
    {
        ArtePixelUI.Barra(zona, fraccion, color);
    }

    private void Icono(string nombre, float x, float y) => GUI.DrawTexture(new Rect(x, y, 24f, 24f), ArtePixelUI.Icono(nombre));

    /// <summary>
    /// Wraps text in a rich-text color tag using the color's RGB hex (alpha is dropped). This only
    /// has an effect in styles with richText on, which all the text styles here inherit from texto.
    /// </summary>
    private static string Pintar(string texto, Color color) =>
        "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + texto + "</color>";

    // ==================================================================
    // barra superior
    // ==================================================================
    private void DibujarBarraSuperior()
    {
        // The whole 66-unit-tall strip is registered, so clicks anywhere on the bar do not reach
        // the world.
        GUI.Box(Ocupar(new Rect(0, 0, AnchoVirtual, 66f)), GUIContent.none, fondoOscuro);

        // plata
        GUIStyle plata = new GUIStyle(textoGrande);
        // Money turns red as soon as it is negative.
        plata.normal.textColor = J.plata >= 0 ? Juego.ColorPlata : Juego.ColorMalo;
        Icono("plata", 14f, 9f);
        GUI.Label(new Rect(44, 6, 200, 32), Catalogo.Plata(J.plata), plata);
        // el gasto semanal en rojo: si el número daba el mismo gris que todo, se leía neutro
        GUI.Label(new Rect(16, 38, 260, 22), "Gasto semanal: " + Pintar(Catalogo.Plata(J.GastoSemanal), Juego.ColorMalo), textoChico);

        // nivel + progreso
        int n = J.NivelAgencia;
        // NivelAgencia is used as an index into NombreNivel, so it must stay within that array.
        string nombre = Catalogo.NombreNivel[n];
        Icono("nivel", 250f, 5f);
        GUI.Label(new Rect(280, 6, 300, 24), nombre, textoTitulo);

        // En la demo lo decimos en la cara: si no, parece que ya no se puede llegar a ser leyenda
        if (Juego.EsDemo)
        {
            // The DEMO tag is placed right after the level name by measuring the name's width in
            // the title style, so it follows names of any length.
            float anchoNombre = textoTitulo.CalcSize(new GUIContent(nombre)).x;
            GUIStyle etiqueta = new GUIStyle(textoChico) { fontStyle = FontStyle.Bold };
            etiqueta.normal.textColor = Juego.ColorOro;
            GUI.Label(new Rect(284 + anchoNombre, 11, 60, 18), "DEMO", etiqueta);
        }
        // The progress bar is shown only while a higher level exists; at the last threshold index
        // there is no next threshold to measure against.
        if (n < Catalogo.UmbralNivel.Length - 1)
        {
            long desde = Catalogo.UmbralNivel[n], hasta = Catalogo.UmbralNivel[n + 1];
            // Progress inside the current level. For example, with thresholds 10,000 and 30,000
            // and 20,000 in total sales, (20,000 − 10,000) / 20,000 = 0.5. The cast makes the
            // division fractional.
            float fr = (float)(J.totalVentas - desde) / (hasta - desde);
            Barra(new Rect(250, 34, 220, 10), fr, Juego.ColorOro);
            GUI.Label(new Rect(250, 44, 300, 20), "Ventas: " + Catalogo.Plata(J.totalVentas) + " / " + Catalogo.Plata(hasta), textoChico);
        }

        // reputación
        Icono("reputacion", 515f, 4f);
        GUI.Label(new Rect(545, 6, 160, 22), "Reputación", texto);
        // Reputation color: 60 and above is good, 30 to 59 is gold, below 30 is bad. The bar takes
        // it as a 0–100 value.
        Color cr = J.reputacion >= 60 ? Juego.ColorBueno : (J.reputacion >= 30 ? Juego.ColorOro : Juego.ColorMalo);
        Barra(new Rect(515, 30, 150, 12), J.reputacion / 100f, cr);
        GUI.Label(new Rect(515, 43, 160, 20), Mathf.RoundToInt(J.reputacion) + " / 100", textoChico);

        // semana
        Icono("semana", 695f, 4f);
        GUI.Label(new Rect(725, 6, 160, 22), "Semana " + J.semana, texto);
        // Fraction of the week elapsed. The bar turns red after 80%.
        float fs = J.tiempoSemana / Catalogo.DuracionSemana;
        Barra(new Rect(695, 30, 140, 12), fs, fs > 0.8f ? Juego.ColorMalo : Juego.ColorNeutro);
        // Seconds left, rounded up. For example, a 60-second week at 47.2 s shows 13 instead of
        // 12.
        int falta = Mathf.CeilToInt(Catalogo.DuracionSemana - J.tiempoSemana);
        GUI.Label(new Rect(695, 43, 200, 20), "Pagás en " + falta + " s", textoChico);

        // salón
        Icono("autos", 862f, 4f);
        GUI.Label(new Rect(892, 6, 200, 22), "Autos: " + J.AutosEnSalon + " / " + J.Lugares, texto);
        Icono("vendidos", 862f, 34f);
        GUI.Label(new Rect(892, 37, 200, 22), "Vendidos: " + J.autosVendidos, textoChico);

        // ganga
        float der = AnchoVirtual - 280;
        if (J.ganga != null)
        {
            // PingPong over Time.time * 2 makes the text alternate about every half second while a
            // bargain is on offer.
            bool parpadea = Mathf.PingPong(Time.time * 2f, 1f) > 0.5f;
            if (GUI.Button(new Rect(der, 12, 130, 42), parpadea ? "¡SUBASTA! (B)" : "SUBASTA (B)", botonVerde))
                panel = panel == Panel.Subasta ? Panel.Ninguno : Panel.Subasta;
        }
        else if (GUI.Button(new Rect(der, 12, 130, 42), "SUBASTA (B)", boton))
            panel = panel == Panel.Subasta ? Panel.Ninguno : Panel.Subasta;

        if (GUI.Button(new Rect(der + 140, 12, 130, 42), "MEJORAS (M)", boton))
            panel = panel == Panel.Mejoras ? Panel.Ninguno : Panel.Mejoras;
    }

    /// <summary>
    /// Shows at most three recent notices, newest first, stacked down the right side. They are
    /// hidden while a panel is open.
    /// </summary>
    private void DibujarAvisos()
    {
        if (panel != Panel.Ninguno) return;
        float y = 76f, ancho = 310f;
        float x = AnchoVirtual - ancho - 10;
        int mostrados = 0;
        // Walks the list from the end so the newest come first. Notices older than 12 s are
        // skipped and do not count toward the three.
        for (int i = J.avisos.Count - 1; i >= 0 && mostrados < 3; i--)
        {
            Aviso a = J.avisos[i];
            float vida = Time.time - a.nacido;
            if (vida > 12f) continue;
            mostrados++;
            // Full opacity until the last 2 s of a notice's 12-second life, then a linear fade: at
            // 10 s alpha is 1, at 11 s it is 0.5, at 12 s it is 0.
            float alfa = Mathf.Clamp01((12f - vida) / 2f);
            // The box height comes from the wrapped text height plus 10, so long notices grow and
            // push the next one down by that much plus 4.
            float alto = textoChico.CalcHeight(new GUIContent(a.texto), ancho - 16) + 10;
            Rect z = new Rect(x, y, ancho, alto);
            // GUI.color tints every following draw, so it is reset to white right after this
            // notice.
            GUI.color = new Color(1, 1, 1, alfa);
            GUI.Box(z, GUIContent.none, fondo);
            GUIStyle c = new GUIStyle(textoChico);
            c.normal.textColor = a.color;
            GUI.Label(new Rect(x + 8, y + 5, ancho - 16, alto), a.texto, c);
            GUI.color = Color.white;
            y += alto + 4;
        }
    }

    // ==================================================================
    // etiquetas sobre autos y clientes
    // ==================================================================
    private void DibujarEtiquetasDelMundo()
    {
        // autos
        Vector2 pos;
        // Iterates the lot slots up to J.Lugares. Empty slots and cars behind the camera are
        // skipped.
        for (int i = 0; i < J.Lugares; i++)
        {
            Auto a = J.autosEnLugar[i];
            if (a == null) continue;
            // Anchors the labels a fixed height above the car's pivot in world units. The price
            // box and the preparation bar hang upward from that screen point.
            if (!APantalla(a.transform.position + new Vector3(0, 0.95f, 0), out pos)) continue;
            Rect precio = new Rect(pos.x - 70, pos.y - 30, 140, 20);
            GUI.Box(precio, GUIContent.none, fondo);
            GUI.Label(precio, Catalogo.Plata(a.datos.ValorAparente), textoCentrado);
            Color col = a.EstaImpecable ? Juego.ColorOro : new Color(0.4f, 0.7f, 0.95f);
            Barra(new Rect(pos.x - 70, pos.y - 9, 140, 7), a.datos.preparacion, col);
        }

        // clientes
        foreach (Cliente c in J.clientes)
        {
            // Clients that are leaving get no label.
            if (c == null || c.SeEstaYendo) continue;
            if (!APantalla(c.transform.position + new Vector3(0, 0.56f, 0), out pos)) continue;
            // sombrita bajo los pies
            Texture2D sombra = Sprites.Liso(new Color(0.08f, 0.09f, 0.12f, 0.9f));
            GUI.DrawTexture(new Rect(pos.x - 4, pos.y - 6, 8, 3), sombra);
            GUI.DrawTexture(new Rect(pos.x - 2, pos.y - 3, 4, 2), sombra);
            // While haggling, the label shows only the mood and never the offer. Dudando and
            // AlLimite have their own text and color; any other mood reads as calm.
            if (c.EstaRegateando)
            {
                // sin número: el humor
                string s; Color col;
                switch (c.HumorActual)
                {
                    case Humor.Dudando: s = "dudando..."; col = Juego.ColorOro; break;
                    case Humor.AlLimite: s = "¡no da más!"; col = Juego.ColorMalo; break;
                    default: s = "tranquilo"; col = Juego.ColorBueno; break;
                }
                Rect z = new Rect(pos.x - 55, pos.y - 28, 110, 22);
                GUI.Box(z, GUIContent.none, fondo);
                GUIStyle cs = new GUIStyle(textoCentrado) { fontSize = 13 };
                cs.normal.textColor = col;
                GUI.Label(z, s, cs);
            }
            else
            {
                Rect nombre = new Rect(pos.x - 46, pos.y - 30, 92, 24);
                GUI.Box(nombre, GUIContent.none, fondo);
                GUIStyle ns = new GUIStyle(textoCentrado) { fontSize = 12 };
                // A client taken by the salesman is shown in green as "con vendedor" instead of by
                // name.
                ns.normal.textColor = c.enManosDelVendedor ? Juego.ColorBueno : Color.white;
                GUI.Label(new Rect(nombre.x, nombre.y, nombre.width, 16), c.enManosDelVendedor ? "con vendedor" : c.nombre, ns);
                // Remaining wait as a fraction. A zero initial wait gives an empty bar instead of
                // a division by zero. The bar turns red at 35% or less.
                float pf = c.esperaInicial > 0 ? c.esperaRestante / c.esperaInicial : 0f;
                Barra(new Rect(nombre.x + 4, nombre.y + 16, nombre.width - 8, 5), pf, pf > 0.35f ? Juego.ColorBueno : Juego.ColorMalo);
            }
        }

        // teléfono: barra de llamado
        if (J.salon != null && APantalla(J.salon.Telefono + new Vector3(0, 0.75f, 0), out pos))
        {
            Rect r = new Rect(pos.x - 50, pos.y - 26, 100, 22);
            GUI.Box(r, GUIContent.none, fondo);
            GUIStyle ts = new GUIStyle(textoCentrado) { fontSize = 12 };
            GUI.Label(new Rect(r.x, r.y, r.width, 14), "Llamados", ts);
            Barra(new Rect(r.x + 4, r.y + 14, r.width - 8, 6), J.progresoLlamado, Juego.ColorOro);
        }
    }

    // ==================================================================
    // flotantes (+x / -x)
    // ==================================================================
    private void DibujarFlotantes()
    {
        // Floating texts rise 1.1 world units per second from where they appeared and are
        // projected to the screen every pass.
        foreach (TextoFlotante f in J.flotantes)
        {
            float vida = Time.time - f.nacido;
            Vector3 mundo = f.posicion + new Vector3(0, vida * 1.1f, 0);
            if (!APantalla(mundo, out Vector2 pos)) continue;
            GUIStyle fs = new GUIStyle(f.grande ? textoGrande : textoTitulo) { alignment = TextAnchor.MiddleCenter };
            Color c = f.color;
            // Alpha is 1.2 minus age, clamped: fully opaque for the first 0.2 s, then gone at 1.2
            // s.
            c.a = Mathf.Clamp01(1.2f - vida);
            // A dark copy drawn one unit down and to the right acts as a drop shadow, at 80% of
            // the text's alpha.
            fs.normal.textColor = new Color(0, 0, 0, c.a * 0.8f);
            GUI.Label(new Rect(pos.x - 99, pos.y - 14, 200, 30), f.texto, fs);
            fs.normal.textColor = c;
            GUI.Label(new Rect(pos.x - 100, pos.y - 15, 200, 30), f.texto, fs);
        }
    }

    // ==================================================================
    // regateo
    // ==================================================================
    private void DibujarRegateo()
    {
        // The haggling panel exists only while there is an active client with a wanted car.
        Cliente c = J.clienteActivo;
        if (c == null || c.autoDeseado == null) return;

        float ancho = 460f;
        // The panel sits 190 units above the bottom edge and is registered as interface so clicks
        // on it do not move the owner.
        Rect z = Ocupar(new Rect(AnchoVirtual / 2f - ancho / 2f, AltoVirtual - 190f, ancho, 175f));
        GUI.Box(z, GUIContent.none, fondoOscuro);
        float x = z.x + 16, y = z.y + 10;

        GUI.Label(new Rect(x, y, ancho - 32, 26),
                  c.nombre + " quiere el " + c.autoDeseado.datos.Descripcion, textoTitulo);
        y += 30;

        GUI.Label(new Rect(x, y, 200, 24), "Te ofrece:", texto);
        GUIStyle gran = new GUIStyle(textoGrande);
        gran.normal.textColor = Juego.ColorPlata;
        GUI.Label(new Rect(x + 90, y - 4, 200, 30), Catalogo.Plata(c.oferta), gran);
        // Profit is the offer minus the purchase price. For example, an offer of 7,000 on a car
        // bought for 5,000 shows "ganás" with 2,000, and a negative result is shown as "perdés"
        // with the absolute value.
        int ganancia = c.oferta - c.autoDeseado.datos.precioCompra;
        string ganText = ganancia >= 0 ? Pintar("ganás " + Catalogo.Plata(ganancia), Juego.ColorBueno)
                                       : Pintar("perdés " + Catalogo.Plata(-ganancia), Juego.ColorMalo);
        GUI.Label(new Rect(x + 250, y, 200, 24), ganText, texto);
        y += 32;

        GUI.Label(new Rect(x, y, 90, 20), "Paciencia", textoChico);
        // Patience fraction. The cast makes the division fractional, a zero initial patience shows
        // an empty bar, and the bar turns red at 40% or less.
        float pf = c.pacienciaInicial > 0 ? (float)c.paciencia / c.pacienciaInicial : 0f;
        Barra(new Rect(x + 75, y + 4, ancho - 108, 12), pf, pf > 0.4f ? Juego.ColorBueno : Juego.ColorMalo);
        y += 24;

        GUI.Label(new Rect(x, y, ancho - 32, 20), "Clickealo para insistir. Si duda, estás cerca de su techo.", textoChico);
        y += 24;

        // The sell button's rectangle is published under "vender" before it is drawn.
        botones["vender"] = new Rect(x, y, 200, 36f);
        // The Vender call here passes false. The sell and let-go actions run on the click, inside
        // the same GUI pass.
        if (GUI.Button(new Rect(x, y, 200, 36), "VENDER (Espacio)", botonVerde)) J.Vender(c, false);
        if (GUI.Button(new Rect(x + 214, y, 200, 36), "DEJARLO IR (Q)", boton)) J.DejarIr(c);
    }

    /// <summary>
    /// One-line hint at the bottom center. It is shown only when the help setting is on, no client
    /// is being haggled and no panel is open.
    /// </summary>
    private void DibujarPista()
    {
        if (!MostrarAyudas) return;
        if (J.clienteActivo != null || panel != Panel.Ninguno) return;
        string pista = null;
        bool hayEsperando = false;
        // Looks for at least one client still waiting that the salesman has not taken.
        foreach (Cliente c in J.clientes)
            if (c != null && c.EstaEsperando && !c.enManosDelVendedor) { hayEsperando = true; break; }

        // Only the first matching case gives the hint: a waiting client, then an empty lot, then
        // no sale yet, then free space with more than 2,000 in cash. If none match, nothing is
        // drawn.
        if (hayEsperando)
            pista = "Hay un cliente esperando: clickealo para regatear antes de que se aburra.";
        else if (J.AutosEnSalon == 0)
            pista = "No tenés autos. Abrí la SUBASTA (B) para comprar, o clickeá el teléfono para conseguir una ganga.";
        else if (J.autosVendidos == 0)
            pista = "Clickeá un auto para pulirlo: cada click sube lo que vale. Movete con WASD o clickeando el piso.";
        else if (J.AutosEnSalon < J.Lugares && J.plata > 2000)
            pista = "Tenés lugar libre en el salón. Comprá stock en la SUBASTA (B).";

        if (pista == null) return;
        Rect z = new Rect(AnchoVirtual / 2f - 330f, AltoVirtual - 44f, 660f, 32f);
        GUI.Box(z, GUIContent.none, fondo);
        GUI.Label(z, pista, textoCentrado);
    }

    // ==================================================================
    // subasta
    // ==================================================================
    private void DibujarSubasta()
    {
        // Fixed 720x520 panel centered horizontally, 80 units from the top.
        float ancho = 720f, alto = 520f;
        Rect c = Ocupar(new Rect(AnchoVirtual / 2f - ancho / 2f, 80f, ancho, alto));
        GUI.Box(c, GUIContent.none, fondoOscuro);
        float x = c.x + 18f, y = c.y + 12f;

        DibujarNitido(TituloPixel("SUBASTA DE AUTOS USADOS", 2.4f, true), x, y + 2f);
        if (GUI.Button(new Rect(c.xMax - 46, y, 32, 28), "X", boton)) panel = Panel.Ninguno;
        y += 38;

        // Whether fault information is shown depends on the "mecanico" upgrade level being above
        // 0.
        bool conMecanico = J.Nivel("mecanico") > 0;
        GUI.Label(new Rect(x, y, ancho - 36, 22), conMecanico
            ? "Tu mecánico revisa cada auto y te dice si esconde una falla."
            : "Sin mecánico no sabés si un auto esconde una falla. Comprás a ciegas.", textoChico);
        y += 26;

        // The bargain, if any, is listed first. Each offer returns the y where the next one
        // starts.
        if (J.ganga != null) y = DibujarOferta(J.ganga, x, y, ancho - 36, conMecanico);
        // The loop runs over a copy of J.subasta, so it keeps working even if a purchase changes
        // the list during this pass.
        foreach (OfertaSubasta o in new List<OfertaSubasta>(J.subasta)) y = DibujarOferta(o, x, y, ancho - 36, conMecanico);

        if (J.subasta.Count == 0 && J.ganga == null)
        {
            GUI.Label(new Rect(x, y, ancho - 36, 24), "No queda nada. Esperá a la próxima tanda.", texto);
            y += 30;
        }

        // pie
        y = c.yMax - 50;
        GUI.Label(new Rect(x, y + 6, 300, 24), "Nuevos autos en " + Mathf.CeilToInt(J.SegundosParaNuevaSubasta) + " s", texto);
        bool alcanza = J.plata >= Catalogo.CostoRenovarSubasta;
        // The grey style only signals that the money is short. The click still goes to
        // RenovarSubastaPagando, and a false result shows the error.
        if (GUI.Button(new Rect(c.xMax - 260, y, 242, 36), "RENOVAR YA (" + Catalogo.Plata(Catalogo.CostoRenovarSubasta) + ")", alcanza ? boton : botonApagado))
            if (!J.RenovarSubastaPagando()) Error("No te alcanza para renovar.");
    }

    /// <summary>
    /// Draws one 100-unit-tall offer row at y and returns y + 106, which leaves a 6-unit gap before
    /// the next row.
    /// </summary>
    private float DibujarOferta(OfertaSubasta oferta, float x, float y, float ancho, bool conMecanico)
    {
        DatosAuto d = oferta.auto;
        Rect z = new Rect(x, y, ancho, 100f);
        GUI.Box(z, GUIContent.none, oferta.esGanga ? fondoGanga : fondo);

        GUI.DrawTexture(new Rect(x + 10, y + 22, 108, 60), Sprites.Auto(d.Modelo.carroceria, d.Color).texture, ScaleMode.ScaleToFit);

        float tx = x + 130;
        string titulo = (oferta.esGanga ? "¡GANGA!  " : "") + d.Modelo.nombre + " " + d.NombreColor;
        GUI.Label(new Rect(tx, y + 6, 360, 24), titulo, textoTitulo);

        // Condition color: 75% and above is good, 50% to 74% is gold, below that is bad.
        Color cEstado = d.estado >= 0.75f ? Juego.ColorBueno : (d.estado >= 0.5f ? Juego.ColorOro : Juego.ColorMalo);
        GUI.Label(new Rect(tx, y + 32, 360, 22),
                  "Estado " + Pintar(Mathf.RoundToInt(d.estado * 100f) + "%", cEstado) + "    " + d.kilometros.ToString("N0").Replace(",", ".") + " km", texto);

        string falla = !conMecanico ? Pintar("¿falla? no sabés", Juego.ColorNeutro)
                      : (d.tieneFalla ? Pintar("¡OJO! TIENE UNA FALLA", Juego.ColorMalo) : Pintar("sin fallas", Juego.ColorBueno));
        GUI.Label(new Rect(tx, y + 54, 360, 22), falla, texto);

        // Estimated top price if the car were fully polished, worked out from the model and
        // condition.
        int valorMax = Catalogo.Valor(d.Modelo, d.estado, 1f, false);
        GUI.Label(new Rect(tx, y + 76, 360, 20), "Pulido podés venderlo hasta ~" + Catalogo.Plata(valorMax), textoChico);

        GUIStyle precio = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleRight };
        precio.normal.textColor = J.plata >= oferta.precio ? Juego.ColorPlata : Juego.ColorMalo;
        GUI.Label(new Rect(z.xMax - 200, y + 10, 186, 30), Catalogo.Plata(oferta.precio), precio);

        // A purchase needs both a free slot and enough money, but this only picks the button
        // style. The click always calls J.Comprar, and any returned message is shown as an error.
        bool libre = J.LugarLibre() >= 0;
        bool puede = J.plata >= oferta.precio && libre;
        // Bargains are keyed "comprar_ganga"; regular offers are keyed by their index in
        // J.subasta, for example "comprar_0".
        botones[oferta.esGanga ? "comprar_ganga" : "comprar_" + J.subasta.IndexOf(oferta)] = new Rect(z.xMax - 150, y + 52, 136, 36);
        if (GUI.Button(new Rect(z.xMax - 150, y + 52, 136, 36), "COMPRAR", puede ? botonVerde : botonApagado))
        {
            string mensaje = J.Comprar(oferta);
            if (mensaje != null) Error(mensaje);
        }
        return y + 106;
    }

    // ==================================================================
    // mejoras
    // ==================================================================
    private void DibujarMejoras()
    {
        // Fixed 720x580 panel, 76 units from the top, with a scrolling list below the title.
        float ancho = 720f, alto = 580f;
        Rect c = Ocupar(new Rect(AnchoVirtual / 2f - ancho / 2f, 76f, ancho, alto));
        GUI.Box(c, GUIContent.none, fondoOscuro);
        float x = c.x + 18f, y = c.y + 12f;

        DibujarNitido(TituloPixel("MEJORAS", 2.4f, true), x, y + 2f);
        if (GUI.Button(new Rect(c.xMax - 46, y, 32, 28), "X", boton)) panel = Panel.Ninguno;
        y += 36;

        // altura total de la lista
        float alturaLista = 0f;
        // Each upgrade row takes 70 units (64 of box plus 6 of gap).
        foreach (Mejora m in Mejoras.Todas) alturaLista += 70f;
        // The three section headers take 3 × 28 = 84 units; 90 covers them with a little room to
        // spare.
        alturaLista += 90f;   // título de cada sección

        Rect lista = new Rect(x, y, ancho - 26, c.yMax - y - 10);
        // Screen origin of the list's content, computed from the scroll offset before
        // BeginScrollView updates it. DibujarMejora adds it to publish button rectangles in canvas
        // coordinates instead of scroll-view coordinates.
        origenScrollMejoras = new Vector2(lista.x, lista.y) - desplazamientoMejoras;
        desplazamientoMejoras = GUI.BeginScrollView(lista, desplazamientoMejoras, new Rect(0, 0, ancho - 46, alturaLista));
        float yy = 0;
        // Sections are drawn in this fixed order. An upgrade whose type is not one of these three
        // adds to the list height but is never drawn.
        foreach (TipoMejora t in new[] { TipoMejora.Click, TipoMejora.Empleado, TipoMejora.Negocio })
        {
            string titulo = t == TipoMejora.Empleado ? "EMPLEADOS (cobran sueldo)" : (t == TipoMejora.Click ? "EL CLICK" : "EL NEGOCIO");
            GUIStyle t2 = new GUIStyle(texto) { fontStyle = FontStyle.Bold };
            t2.normal.textColor = Juego.ColorOro;
            GUI.Label(new Rect(0, yy, 400, 24), titulo, t2);
            yy += 28;
            foreach (Mejora m in Mejoras.Todas) if (m.tipo == t) yy = DibujarMejora(m, yy, ancho - 46);
        }
        GUI.EndScrollView();
    }

    /// <summary>
    /// One upgrade row inside the scroll view. Its coordinates are relative to the scroll content,
    /// and it returns y + 70 for the next row.
    /// </summary>
    private float DibujarMejora(Mejora mejora, float y, float ancho)
    {
        int nivel = J.Nivel(mejora.id);
        bool max = J.MejoraAlMaximo(mejora);
        int costo = J.CostoMejora(mejora);
        Rect z = new Rect(0, y, ancho, 64f);
        GUI.Box(z, GUIContent.none, fondo);
        GUI.Label(new Rect(12, y + 4, 300, 24), mejora.nombre + "  " + Pintar("nv " + nivel + "/" + mejora.nivelMaximo, Juego.ColorNeutro), textoTitulo);
        GUI.Label(new Rect(12, y + 28, 380, 20), mejora.descripcion, textoChico);
        GUI.Label(new Rect(12, y + 44, 400, 20), Pintar(Efecto(mejora.id, nivel), Juego.ColorPlata), textoChico);

        string leyenda = max ? "AL MÁXIMO" : Catalogo.Plata(costo);
        // At the maximum level the button reads "AL MÁXIMO" and is greyed out, but a click still
        // calls J.ComprarMejora, and its message, if any, is shown as an error.
        bool puede = !max && J.plata >= costo;
        // The published rectangle is shifted by origenScrollMejoras, so it matches where the
        // button appears on the canvas, not where it is inside the scroll view.
        botones["mejora_" + mejora.id] = new Rect(z.xMax - 160 + origenScrollMejoras.x, y + 14 + origenScrollMejoras.y, 148, 36);
        if (GUI.Button(new Rect(z.xMax - 160, y + 14, 148, 36), leyenda, puede ? botonVerde : botonApagado))
        {
            string mensaje = J.ComprarMejora(mejora);
            if (mensaje != null) Error(mensaje);
        }
        return y + 70;
    }

    /// <summary>
    /// Text of an upgrade's effect, mostly "now → next level", worked out from the Mejoras formulas
    /// at nivel and nivel + 1. Unknown ids give an empty string.
    /// </summary>
    private string Efecto(string id, int nivel)
    {
        // el próximo nivel, para que el jugador sepa cuánto le rinde
        string Porc(float f) => Mathf.RoundToInt(f * 100f) + "%";
        string Dec(float f) => (f * 100f).ToString("0.#") + "%";
        switch (id)
        {
            case "pulidora": return "Ahora " + Porc(Mejoras.PreparacionPorClick(nivel)) + " por click → " + Porc(Mejoras.PreparacionPorClick(nivel + 1));
            case "contacto": return "Ahora " + Porc(Mejoras.DescuentoSubasta(nivel)) + " de descuento → " + Porc(Mejoras.DescuentoSubasta(nivel + 1));
            case "labia": return "Ahora " + Dec(Mejoras.LabiaPorClick(nivel)) + " de suba por click → " + Dec(Mejoras.LabiaPorClick(nivel + 1));
            case "agenda": return "Ahora " + Dec(Mejoras.LlamadoPorClick(nivel)) + " por llamado → " + Dec(Mejoras.LlamadoPorClick(nivel + 1));
            case "manos": return "Ahora " + Porc(Mejoras.ProbabilidadTriple(nivel)) + " de click triple → " + Porc(Mejoras.ProbabilidadTriple(nivel + 1));
            // The lot upgrade reads J.Lugares instead of the level, and the next value is capped
            // at LugaresMaximos.
            case "salon": return "Ahora " + J.Lugares + " lugares → " + Mathf.Min(Catalogo.LugaresMaximos, J.Lugares + 1);
            case "carisma": return "Ahora +" + Mejoras.PacienciaExtra(nivel) + " de paciencia → +" + Mejoras.PacienciaExtra(nivel + 1);
            case "lavador": return "Ahora " + Dec(Mejoras.LavadorPorSegundo(nivel)) + " por segundo → " + Dec(Mejoras.LavadorPorSegundo(nivel + 1));
            // At level 0 the salesman line describes what level 1 would do; once hired it shows
            // the current closing percentage and time.
            case "vendedor": return nivel == 0
                ? "Cerraría al " + Porc(Mejoras.VendedorCierraAl(1)) + " del techo del cliente"
                : "Cierra al " + Porc(Mejoras.VendedorCierraAl(nivel)) + " en " + Mejoras.VendedorTarda(nivel).ToString("0") + " s";
            case "publicidad": return "Clientes cada " + Porc(Mejoras.FactorPublicidad(nivel)) + " del tiempo → " + Porc(Mejoras.FactorPublicidad(nivel + 1));
            case "mecanico": return nivel == 0 ? "Revela las fallas escondidas" : "Ya ves las fallas";
        }
        return "";
    }

    // ==================================================================
    // fin de la demo
    // ==================================================================
    private void DibujarFinDemo()
    {
        // Full-screen dimmer drawn first, so the box and text below it stay bright.
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, .78f)));
        Rect r = new Rect(AnchoVirtual / 2f - 300, AltoVirtual / 2f - 150, 600, 300);
        GUI.Box(r, GUIContent.none, fondoOscuro);
        GUIStyle t = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleCenter, fontSize = 32 };
        t.normal.textColor = Juego.ColorOro;
        GUI.Label(new Rect(r.x, r.y + 26, r.width, 44), "¡TE CONVERTISTE EN UNA AGENCIA!", t);

        GUIStyle st = new GUIStyle(textoCentrado) { wordWrap = true, fontSize = 18 };
        GUI.Label(new Rect(r.x + 36, r.y + 92, r.width - 72, 60),
                  "Tu garaje de barrio ahora es una agencia de verdad. " +
                  "Vendiste " + J.autosVendidos + " autos y facturaste " + Catalogo.Plata(J.totalVentas) + ".", st);

        GUIStyle gracias = new GUIStyle(textoCentrado) { wordWrap = true, fontSize = 17, fontStyle = FontStyle.Bold };
        gracias.normal.textColor = Juego.ColorPlata;
        GUI.Label(new Rect(r.x + 36, r.y + 160, r.width - 72, 40),
                  "¡Felicitaciones! Terminaste la demo.", gracias);

        // The only button here quits the application.
        if (GUI.Button(new Rect(r.x + 200, r.yMax - 64, 200, 44), "SALIR", botonVerde)) Application.Quit();
    }

    // ==================================================================
    // fin de la leyenda
    // ==================================================================
    private void DibujarFinalLeyenda()
    {
        // The legend screen is drawn instead of the bankruptcy, confirmation and pause screens,
        // because it comes first in OnGUI's chain of checks.
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, .82f)));
        Rect r = new Rect(AnchoVirtual / 2f - 330, AltoVirtual / 2f - 180, 660, 360);
        GUI.Box(r, GUIContent.none, fondoOscuro);
        GUIStyle t = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleCenter, fontSize = 34 };
        t.normal.textColor = Juego.ColorOro;
        GUI.Label(new Rect(r.x, r.y + 24, r.width, 46), "¡SOS LA LEYENDA DEL RUBRO!", t);

        GUIStyle st = new GUIStyle(textoCentrado) { wordWrap = true, fontSize = 18 };
        GUI.Label(new Rect(r.x + 40, r.y + 88, r.width - 80, 70),
                  "Empezaste con un garaje de barrio y un sedán gastado. " +
                  "Hoy todo el mundo sabe dónde comprar un auto: en tu agencia.", st);

        GUIStyle logro = new GUIStyle(textoCentrado) { wordWrap = true, fontSize = 17, fontStyle = FontStyle.Bold };
        logro.normal.textColor = Juego.ColorPlata;
        GUI.Label(new Rect(r.x + 40, r.y + 168, r.width - 80, 60),
                  "Vendiste " + J.autosVendidos + " autos en " + J.semana + " semanas " +
                  "y facturaste " + Catalogo.Plata(J.totalVentas) + ".", logro);

        GUIStyle gracias = new GUIStyle(textoCentrado) { wordWrap = true, fontSize = 16 };
        GUI.Label(new Rect(r.x + 40, r.y + 228, r.width - 80, 30), "¡Gracias por jugar!", gracias);

        if (GUI.Button(new Rect(r.x + 200, r.yMax - 70, 260, 46), "SEGUIR JUGANDO", botonVerde))
            J.SeguirDespuesDeLeyenda();
    }

    /// <summary>
    /// Shown while J.enQuiebra is true. Its button restarts through J.EmpezarDeNuevo directly,
    /// without the confirmation step.
    /// </summary>
    private void DibujarQuiebra()
    {
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, .75f)));
        Rect r = new Rect(AnchoVirtual / 2f - 260, AltoVirtual / 2f - 150, 520, 300);
        GUI.Box(r, GUIContent.none, fondoOscuro);
        GUIStyle t = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleCenter, fontSize = 34 };
        t.normal.textColor = Juego.ColorMalo;
        GUI.Label(new Rect(r.x, r.y + 20, r.width, 44), "QUEBRASTE", t);

        GUIStyle st = new GUIStyle(textoCentrado) { wordWrap = true };
        GUI.Label(new Rect(r.x + 30, r.y + 80, r.width - 60, 120),
                  "Dos semanas seguidas en rojo y el banco te cerró la agencia.\n\n" +
                  "Llegaste a " + Catalogo.NombreNivel[J.NivelAgencia].ToLower() + ", vendiste " + J.autosVendidos +
                  " autos y facturaste " + Catalogo.Plata(J.totalVentas) + ".", st);

        if (GUI.Button(new Rect(r.x + 130, r.yMax - 66, 260, 44), "REINTENTAR", botonVerde)) J.EmpezarDeNuevo();
    }

    // ==================================================================
    // menú principal
    // ==================================================================
    private Texture2D degrade;
    /// <summary>
    /// Menu icons from SpritesClasicos, built once by ArmarIconos.
    /// </summary>
    private Texture2D iconoAuto, iconoCliente, iconoTelefono, iconoDueno;

    /// <summary>
    /// Builds on first use a 256x1 horizontal gradient that stays dark and almost opaque (0.95) up
    /// to 45% of its width, then eases to fully transparent at the right end. Drawn 800 units wide,
    /// that is solid up to 360 units and fading until 800.
    /// </summary>
    private Texture2D Degrade()
    {
        if (degrade != null) return degrade;
        degrade = new Texture2D(256, 1, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
        for (int i = 0; i < 256; i++)
        {
            float f = i / 255f;
            // oscuro a la izquierda, transparente hacia la derecha
            float a = 0.95f * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 1f, f)));
            degrade.SetPixel(i, 0, new Color(0.03f, 0.03f, 0.05f, a));
        }
        degrade.Apply();
        return degrade;
    }

    /// <summary>Si hay que mostrar las ayudas del juego. Se guarda aparte del resto.</summary>
    private bool MostrarAyudas
    {
        // Stored in PlayerPrefs outside the saved game. It defaults to 1 (on) when the key was
        // never written, and every change is written to disk at once.
        get => PlayerPrefs.GetInt(ClaveAyudas, 1) == 1;
        set { PlayerPrefs.SetInt(ClaveAyudas, value ? 1 : 0); PlayerPrefs.Save(); }
    }
    private const string ClaveAyudas = "agencia_ayudas";

    private Texture2D TituloPixel(string texto, float tamanoVirtual, bool dorado)
    {
        // The pixel size is turned into real screen pixels and rounded. For example, 2.4 at a
        // scale of 1.5 gives 4, and it is never less than 1.
        int tamano = Mathf.Max(1, Mathf.RoundToInt(tamanoVirtual * escala));
        string clave = texto + "|" + tamano + "|" + dorado;
        // A cached entry is reused only if its texture still exists; a destroyed texture compares
        // equal to null in Unity and gets rendered again.
        if (titulosPixel.TryGetValue(clave, out Texture2D cacheada) && cacheada != null) return cacheada;
        FuentePixel.Estilo estilo = dorado ? FuentePixel.Estilo.Dorado(tamano) : FuentePixel.Estilo.Blanco(tamano);
        Texture2D textura = FuentePixel.Renderizar(texto, tamano, estilo);
        titulosPixel[clave] = textura;
        return textura;
    }

    /// <summary>
    /// Dividing the texture size by escala cancels the GUI.matrix scale, so pixel-font textures are
    /// drawn one texel per screen pixel with no resampling. Returns the rectangle used, in virtual
    /// units.
    /// </summary>
    private Rect DibujarNitido(Texture2D textura, float x, float y, float alfa = 1f)
    {
        Rect zona = new Rect(x, y, textura.width / escala, textura.height / escala);
        // The previous GUI.color is restored afterward, so the alpha does not affect later draws.
        Color anterior = GUI.color;
        GUI.color = new Color(1f, 1f, 1f, alfa);
        GUI.DrawTexture(zona, textura);
        GUI.color = anterior;
        return zona;
    }

    private void ArmarIconos()
    {
        // iconoAuto works as the marker for all four icons, since they are always built together.
        if (iconoAuto != null) return;
        iconoAuto = SpritesClasicos.Auto(Carroceria.Sedan, Catalogo.ColoresAuto[0]).texture;
        iconoCliente = SpritesClasicos.Persona(new Color(0.3f, 0.45f, 0.7f), new Color(0.96f, 0.82f, 0.68f), new Color(0.40f, 0.25f, 0.12f), false).texture;
        iconoDueno = SpritesClasicos.Persona(new Color(0.14f, 0.16f, 0.22f), new Color(0.92f, 0.76f, 0.6f), new Color(0.20f, 0.13f, 0.08f), true).texture;
        iconoTelefono = SpritesClasicos.Telefono().texture;
    }

    /// <summary>
    /// Menu button drawn by hand: a background, a side stripe and the text reflect hover, and an
    /// invisible GUI.Button on top handles the click. It publishes its rectangle under the given
    /// key and returns true on click.
    /// </summary>
    private bool BotonMenu(string clave, Rect zona, string titulo, string subtitulo, bool destacado)
    {
        botones[clave] = zona;
        // Hover is worked out here instead of using style states, so cursorFalso can force it.
        // Event.current.mousePosition is already in the scaled canvas units.
        bool hayMouse = zona.Contains(cursorFalso ?? Event.current.mousePosition);
        Color fondo = destacado ? new Color(0.16f, 0.42f, 0.22f, hayMouse ? 0.98f : 0.9f)
                                : new Color(0.10f, 0.11f, 0.15f, hayMouse ? 0.96f : 0.82f);
        // A normal button under the mouse uses a lighter blue-grey; a highlighted one keeps its
        // green and only becomes more opaque.
        if (hayMouse && !destacado) fondo = new Color(0.20f, 0.22f, 0.30f, 0.96f);
        GUI.DrawTexture(zona, Sprites.Liso(fondo));

        // raya lateral, más gruesa cuando está el mouse encima
        GUI.DrawTexture(new Rect(zona.x, zona.y, hayMouse ? 6 : 3, zona.height), Sprites.Liso(hayMouse ? Juego.ColorOro : new Color(0.35f, 0.37f, 0.42f)));

        GUIStyle estiloTitulo = new GUIStyle(texto) { fontSize = 21, fontStyle = FontStyle.Bold, wordWrap = false };
        estiloTitulo.normal.textColor = hayMouse ? Juego.ColorOro : Color.white;
        // sin subtítulo el título tiene que quedar centrado, no arriba al ras
        float tituloY = string.IsNullOrEmpty(subtitulo) ? zona.y + zona.height / 2f - 13f : zona.y + 6;
        GUI.Label(new Rect(zona.x + 22 + (hayMouse ? 4 : 0), tituloY, zona.width - 30, 28), titulo, estiloTitulo);
        if (!string.IsNullOrEmpty(subtitulo))
        {
            GUIStyle estiloSubtitulo = new GUIStyle(textoChico) { wordWrap = false };
            estiloSubtitulo.normal.textColor = new Color(0.72f, 0.74f, 0.78f);
            GUI.Label(new Rect(zona.x + 22 + (hayMouse ? 4 : 0), zona.y + 32, zona.width - 30, 20), subtitulo, estiloSubtitulo);
        }

        // GUIStyle.none draws nothing, so only the click is handled. It still respects
        // GUI.enabled, so buttons under a confirmation do not respond, though they still light up
        // on hover.
        return GUI.Button(zona, GUIContent.none, GUIStyle.none);
    }

    /// <summary>Resumen de la partida guardada, o null si no hay.</summary>
    private string ResumenGuardado()
    {
        // Returns null when there is no save, which DibujarMenu uses to decide between CONTINUAR
        // and a direct new game.
        Guardado g = J.LeerResumenGuardado();
        if (g == null) return null;
        // The level is worked out again from the saved total sales instead of being stored, and
        // the week is shown as at least 1.
        int nivel = Catalogo.NivelPorGanancia(g.totalVentas);
        return Catalogo.NombreNivel[nivel] + "  ·  " + Catalogo.Plata(g.plata) + "  ·  semana " + Mathf.Max(1, g.semana) + "  ·  " + g.autosVendidos + " vendidos";
    }

    private void DibujarMenu()
    {
        ArmarIconos();
        float tiempo = Time.time;

        // The gradient covers only the left 800 units, darkening behind the logo and buttons while
        // the right side stays clear.
        GUI.DrawTexture(new Rect(0, 0, 800f, AltoVirtual), Degrade());   // banda de medio ancho

        // logo y lema: escalon en multiplos enteros del pixel de referencia para no partirlo mal
        float escalaLogo = 5.090909f;
        // The logo's pixel size is rounded to whole pixels, with a minimum of 2. For example, 5.09
        // × 1.5 = 7.6 gives 8.
        Texture2D logo = Logo.Generar(Mathf.Max(2, Mathf.RoundToInt(escalaLogo * escala)));
        // el logo respira unos pixeles hacia arriba y abajo en el tiempo, y el lema lo sigue
        float vaivenLogo = Mathf.Sin(tiempo * 1.3f) * 3f;
        // The logo moves up and down by up to 3 units on a sine of Time.time.
        Rect logoZona = DibujarNitido(logo, 52f, 30f + vaivenLogo);
        // un margen fijo debajo del logo
        GUIStyle lema = new GUIStyle(texto) { fontSize = 17, fontStyle = FontStyle.Italic, wordWrap = false };
        lema.normal.textColor = new Color(0.86f, 0.86f, 0.82f);
        // Subtracting the sway from the logo's bottom edge cancels it, so the motto stays at a
        // fixed height: 30 + logo height + 4.
        float lemaY = logoZona.yMax + 4f - vaivenLogo;
        GUI.Label(new Rect(60, lemaY, 620, 26), "Pulí. Regateá. Comprá barato. Hacé crecer tu imperio.", lema);

        // botones
        float x = 60f, y = Mathf.Max(lemaY + 40f, 290f);
        float ancho = 380f, alto = 56f, paso = alto + 10f;

        string resumen = ResumenGuardado();
        // Everything from here to the GUI.enabled reset is inert while a confirmation dialog is
        // open.
        GUI.enabled = subMenu != SubMenu.ConfirmarNueva && subMenu != SubMenu.ConfirmarBorrar;   // debajo de la confirmación

        if (resumen != null)
        {
            if (BotonMenu("menu_continuar", new Rect(x, y, ancho, alto), "CONTINUAR", resumen, true))
            { subMenu = SubMenu.Ninguno; J.ArrancarPartida(false); return; }
            y += paso;
        }
        if (BotonMenu("menu_nueva", new Rect(x, y, ancho, alto),
                      "NUEVA PARTIDA", "Un garaje de barrio, $5.000 y un sedán gastado", resumen == null))
        {
            if (resumen != null) subMenu = SubMenu.ConfirmarNueva;
            else { subMenu = SubMenu.Ninguno; J.ArrancarPartida(true); return; }
        }
        y += paso;
        if (BotonMenu("menu_ayuda", new Rect(x, y, ancho, alto),
                      "CÓMO SE JUEGA", "Todo lo que tenés que saber en un minuto", false))
            subMenu = subMenu == SubMenu.ComoSeJuega ? SubMenu.Ninguno : SubMenu.ComoSeJuega;
        y += paso;
        if (BotonMenu("menu_opciones", new Rect(x, y, ancho, alto),
                      "OPCIONES", "Música, sonido, pantalla y partida guardada", false))
            subMenu = subMenu == SubMenu.Opciones ? SubMenu.Ninguno : SubMenu.Opciones;
        y += paso;
        if (BotonMenu("menu_salir", new Rect(x, y, ancho, alto), "SALIR", null, false))
            Application.Quit();

        DibujarCartelAbierto(tiempo);
        DibujarPieDeMenu();
        DibujarCintaConsejos(tiempo);
        // The sub-screens are drawn after this reset, so their controls work even while the
        // buttons behind them are disabled.
        GUI.enabled = true;

        switch (subMenu)
        {
            case SubMenu.ComoSeJuega: DibujarComoSeJuega(); break;
            case SubMenu.Opciones: DibujarOpciones(); break;
            case SubMenu.ConfirmarNueva:
                // The summary is embedded in the warning, so the player sees which save would be
                // lost.
                DibujarConfirmar("¿Empezar una agencia nueva?", "Se borra la que tenés guardada: " + resumen + ".",
                                 "SÍ, EMPEZAR DE CERO", () => { subMenu = SubMenu.Ninguno; J.ArrancarPartida(true); });
                break;
            case SubMenu.ConfirmarBorrar:
                DibujarConfirmar("¿Borrar la partida guardada?", "No se puede deshacer. La próxima vez arrancás de cero.",
                                 "SÍ, BORRAR", () => { subMenu = SubMenu.Opciones; J.BorrarPartidaGuardada(); });
                break;
        }
    }

    /// <summary>El cartel de "ABIERTO" titilando arriba a la derecha.</summary>
    private void DibujarCartelAbierto(float t)
    {
        // Neon-style "ABIERTO" sign at the top right, with a pulsing alpha. It is drawn on every
        // menu pass.
        Texture2D neon = TituloPixelNeon("ABIERTO", 4.2f);
        // titila como los carteles reales: dos pulsos seguidos y se queda prendido
        float ciclo = t % 6.5f;
        float alfa = (ciclo > 5.6f && ciclo < 5.7f) || (ciclo > 5.85f && ciclo < 5.95f) ? 0.25f
                   : 0.9f + Mathf.Sin(t * 9f) * 0.05f;

        // Virtual size of the texture, the same conversion that DibujarNitido uses.
        float ancho = neon.width / escala, alto = neon.height / escala;
        float x = AnchoVirtual - ancho - 46f, y = 68f * 0.5f;
        // panelcito de fondo para que el verde se lea sobre el cielo y sobre los edificios
        Rect panel = new Rect(x - 16f, y - 12f, ancho + 32f, alto + 44f);
        GUI.DrawTexture(panel, Sprites.Liso(new Color(0.05f, 0.06f, 0.08f, 0.85f)));
        GUI.DrawTexture(new Rect(panel.x, panel.y, panel.width, 2f), Sprites.Liso(new Color(0.3f, 0.32f, 0.36f)));
        GUI.DrawTexture(new Rect(panel.x, panel.yMax - 2f, panel.width, 2f), Sprites.Liso(new Color(0.3f, 0.32f, 0.36f)));

        // halo del neon: la misma palabra estirada y casi transparente, atrás
        Color ant = GUI.color;
        // The halo is the same texture drawn 6 units larger on every side with a faint green tint,
        // scaled with the sign's alpha, so it dims along with the flicker.
        GUI.color = new Color(0.4f, 1f, 0.5f, 0.18f * alfa);
        GUI.DrawTexture(new Rect(x - 6f, y - 6f, ancho + 12f, alto + 12f), neon);
        GUI.color = ant;

        DibujarNitido(neon, x, y, alfa);

        GUIStyle horario = new GUIStyle(textoChico) { alignment = TextAnchor.MiddleCenter };
        horario.normal.textColor = new Color(0.62f, 0.66f, 0.7f);
        GUI.Label(new Rect(panel.x, panel.yMax - 24f, panel.width, 18f), "de lunes a lunes", horario);
    }

    private Texture2D TituloPixelNeon(string texto, float tamanoVirtual)
    {
        // Same caching scheme as TituloPixel, with a "neon|" prefix in the key so its entries
        // never collide with the gold or white titles.
        int tamano = Mathf.Max(1, Mathf.RoundToInt(tamanoVirtual * escala));
        string clave = "neon|" + texto + "|" + tamano;
        if (titulosPixel.TryGetValue(clave, out Texture2D cacheada) && cacheada != null) return cacheada;
        FuentePixel.Estilo estilo = new FuentePixel.Estilo
        {
            arriba = new Color(0.75f, 1f, 0.70f),      // verde neón, distinto del dorado de los títulos
            abajo = new Color(0.25f, 0.92f, 0.40f),
            contorno = new Color(0.04f, 0.20f, 0.08f),
            grosorContorno = Mathf.Max(1, tamano / 3),
            sombra = new Color(0, 0, 0, 0), sombraX = 0, sombraY = 0,
        };
        Texture2D textura = FuentePixel.Renderizar(texto, tamano, estilo);
        titulosPixel[clave] = textura;
        return textura;
    }

    /// <summary>
    /// Footer in the bottom-left corner with the version (and DEMO when it applies) plus a line of
    /// controls, on a dark strip.
    /// </summary>
    private void DibujarPieDeMenu()
    {
        GUIStyle chico = new GUIStyle(textoChico) { wordWrap = false };
        chico.normal.textColor = new Color(0.55f, 0.57f, 0.62f);
        // panelito oscurecido para que la línea se lea aunque el cielo se ponga blanco
        GUI.DrawTexture(new Rect(50, AltoVirtual - 76, 470, 44), Sprites.Liso(new Color(0.03f, 0.03f, 0.05f, 0.72f)));
        // This color replaces the one set four lines above before any label uses it, so this is
        // the color shown.
        chico.normal.textColor = new Color(0.72f, 0.74f, 0.78f);
        string version = Version + (Juego.EsDemo ? "  ·  " + Pintar("DEMO", Juego.ColorOro) : "");
        GUI.Label(new Rect(60, AltoVirtual - 70, 400, 18), version, chico);
        GUI.Label(new Rect(60, AltoVirtual - 54, 600, 18), "Mouse: clickeá para trabajar  ·  WASD: caminá  ·  Esc: pausa", chico);
    }

    /// <summary>Tira de consejos que se desliza abajo del menú.</summary>
    private void DibujarCintaConsejos(float t)
    {
        // Strip 30 units tall at the bottom edge with a gold line on top; the scrolling tips run
        // inside it.
        Rect franja = new Rect(0, AltoVirtual - 30, AnchoVirtual, 30);
        GUI.DrawTexture(franja, Sprites.Liso(new Color(0.02f, 0.02f, 0.03f, 0.92f)));
        GUI.DrawTexture(new Rect(0, franja.y, AnchoVirtual, 2), Sprites.Liso(Juego.ColorOro));

        string cinta = "";
        // All tips are joined into one long string with separators. The string is rebuilt and
        // measured on every call.
        foreach (string s in Consejos) cinta += "CONSEJO:  " + s + "          •          ";
        GUIStyle gris = new GUIStyle(textoChico) { fontSize = 13, wordWrap = false };
        gris.normal.textColor = new Color(0.85f, 0.86f, 0.82f);
        float ancho = gris.CalcSize(new GUIContent(cinta)).x;
        // The scroll position wraps at the string's width. For example, with a width of 3000 at t
        // = 60, 3300 % 3000 = 300.
        float x = (t * 55f) % ancho;
        // dos copias para que el corte no se note
        GUI.BeginGroup(franja);
        GUI.Label(new Rect(-x, 6, ancho, 22), cinta, gris);
        GUI.Label(new Rect(ancho - x, 6, ancho, 22), cinta, gris);
        GUI.EndGroup();
    }

    private static readonly string[] Consejos =
    {
        "Si el cliente duda, cerrá la venta: el próximo click puede espantarlo.",
        "Un auto impecable atrae hasta cuatro veces más clientes.",
        "Sin mecánico comprás a ciegas: una falla escondida te cuesta plata y fama.",
        "El teléfono es gratis: llamá a tus contactos cuando no tengas nada que pulir.",
        "Los empleados cobran cada semana, haya ventas o no.",
        "Dos semanas seguidas en rojo y el banco te cierra la agencia.",
        "Con buena fama los clientes vienen con más plata y más paciencia.",
        "Manos de oro: a veces un click vale triple.",
        "El vendedor cierra solo, pero vos regateando sacás más.",
    };

    /// <summary>
    /// Scrolling help panel on the right side of the menu. It is registered with Ocupar, and its
    /// content has a fixed height of 1500 units no matter how much text there is.
    /// </summary>
    private void DibujarComoSeJuega()
    {
        float ancho = 660f, alto = 650f;
        Rect z = Ocupar(new Rect(AnchoVirtual - ancho - 30, 24, ancho, alto));
        GUI.DrawTexture(z, Sprites.Liso(new Color(0.05f, 0.05f, 0.08f, 0.96f)));
        GUI.DrawTexture(new Rect(z.x, z.y, z.width, 3), Sprites.Liso(Juego.ColorOro));

        DibujarNitido(TituloPixel("CÓMO SE JUEGA", 3.2f, true), z.x + 22, z.y + 16);
        if (GUI.Button(new Rect(z.xMax - 46, z.y + 14, 32, 28), "X", botonInicio)) subMenu = SubMenu.Ninguno;

        Rect lista = new Rect(z.x + 16, z.y + 70, z.width - 24, z.height - 82);
        // 22 units are kept free for the vertical scrollbar.
        float anchoUtil = lista.width - 22;
        desplazamientoAyuda = GUI.BeginScrollView(lista, desplazamientoAyuda, new Rect(0, 0, anchoUtil, 1500));
        float y = 0;
        GUIStyle cuerpo = new GUIStyle(texto) { fontSize = 15 };

        y = Seccion("EL OBJETIVO", y, anchoUtil);
        y = Parrafo("Arrancás con un garaje de barrio, " + Catalogo.Plata(Catalogo.PlataInicial) + " y un sedán gastado. Comprá autos, dejalos impecables y vendelos más caros de lo que te salieron. Con cada venta tu agencia crece, y con ella los autos que te ofrecen.", y, anchoUtil, cuerpo);

        y = Seccion("CLICKEÁ PARA GANAR", y, anchoUtil);
        y = ConIcono(iconoAuto, "Un auto: lo pulís. Cada click sube lo que vale. Impecable se vende hasta un 30% más caro y atrae más clientes.", y, anchoUtil, cuerpo);
        y = ConIcono(iconoCliente, "Un cliente: regateás. Cada click sube su oferta, pero le gasta paciencia.", y, anchoUtil, cuerpo);
        y = ConIcono(iconoTelefono, "El teléfono del escritorio: llamás a tus contactos. Al llenar la barra te cae una ganga en la subasta, a mitad de precio.", y, anchoUtil, cuerpo);
        y = ConIcono(iconoDueno, "Vos caminás por el salón. Si clickeás algo lejos, vas solo hasta ahí y al llegar el click cuenta.", y, anchoUtil, cuerpo);

        y = Seccion("EL REGATEO", y, anchoUtil);
        y = Parrafo("Nadie te dice cuánta plata tiene. Mirá su cara: " + Pintar("TRANQUILO", Juego.ColorBueno) + " todavía da más, " + Pintar("DUDANDO", Juego.ColorOro) + " está cerca de su techo, " + Pintar("¡NO DA MÁS!", Juego.ColorMalo) + " ya llegó. Si seguís insistiendo se va enojado y perdés fama. Espacio vende, Q lo deja ir.", y, anchoUtil, cuerpo);

        y = Seccion("LA SUBASTA", y, anchoUtil);
        y = Parrafo("Ves el estado y los kilómetros de cada auto, pero no sus fallas escondidas. Si vendés uno con falla, el cliente vuelve furioso: le devolvés parte de la plata y tu fama cae. El mecánico de confianza te las muestra antes de comprar.", y, anchoUtil, cuerpo);

        y = Seccion("MEJORAS Y EMPLEADOS", y, anchoUtil);
        y = Parrafo("Mejorá tu click (pulidora, curso de ventas, agenda, manos de oro, carisma), contratá un lavador que pule solo y un vendedor que atiende solo, y hacé crecer el negocio con publicidad, más lugares en el salón y contactos en la subasta. Los empleados cobran sueldo cada semana.", y, anchoUtil, cuerpo);

        y = Seccion("LA SEMANA", y, anchoUtil);
        y = Parrafo("Cada " + Mathf.RoundToInt(Catalogo.DuracionSemana) + " segundos pagás alquiler y sueldos. Una semana en rojo se perdona. Dos seguidas, quebrás y el banco te cierra la agencia.", y, anchoUtil, cuerpo);

        y = Seccion("CRECÉ", y, anchoUtil);
        // One line per level: the first reads as the starting point, and each later one shows the
        // sales threshold from Catalogo.UmbralNivel at the same index.
        for (int i = 0; i < Catalogo.NombreNivel.Length; i++)
        {
            string f = i == 0 ? "donde empezás" : "facturando " + Catalogo.Plata(Catalogo.UmbralNivel[i]);
            GUI.Label(new Rect(14, y, anchoUtil - 14, 22), Pintar((i + 1) + ".  " + Catalogo.NombreNivel[i], Juego.ColorOro) + "   " + f, cuerpo);
            y += 24;
        }
        y += 10;

        y = Seccion("CONTROLES", y, anchoUtil);
        string[,] teclas = { { "Click izquierdo", "trabajar sobre algo, o caminar hasta donde clickeás" },
                             { "WASD / flechas", "caminar" }, { "Espacio", "venderle al cliente con el que regateás" },
                             { "Q", "dejar ir al cliente" }, { "B", "abrir la subasta" }, { "M", "abrir las mejoras" },
                             { "R", "reintentar desde cero" }, { "Esc", "cerrar paneles y pausa" } };
        // GetLength(0) counts the rows of the two-column key table, so adding a row is enough to
        // show it.
        for (int i = 0; i < teclas.GetLength(0); i++)
        {
            // la tecla va en un cuadro con fondo, para que se lea en blanco aunque el cielo esté claro
            Rect tecla = new Rect(14, y, 150, 24);
            GUI.DrawTexture(tecla, Sprites.Liso(new Color(0.16f, 0.17f, 0.22f)));
            GUIStyle clave = new GUIStyle(textoCentrado) { fontSize = 14, fontStyle = FontStyle.Bold };
            GUI.Label(tecla, teclas[i, 0], clave);
            GUI.Label(new Rect(176, y + 2, anchoUtil - 180, 24), teclas[i, 1], cuerpo);
            y += 30;
        }

        GUI.EndScrollView();
    }

    /// <summary>
    /// Draws a gold pixel title at its native pixel size (divided by escala) and returns the y
    /// below it plus 6. The 8-unit gap above separates it from the previous block.
    /// </summary>
    private float Seccion(string titulo, float y, float ancho)
    {
        y += 8;
        Texture2D tinta = TituloPixel(titulo, 2.4f, true);
        GUI.DrawTexture(new Rect(4, y, tinta.width / escala, tinta.height / escala), tinta);
        y += tinta.height / escala + 6;
        return y;
    }

    /// <summary>
    /// Measures the wrapped text at the indented width, draws it 14 units in, and returns the y
    /// after it plus 12.
    /// </summary>
    private float Parrafo(string contenido, float y, float ancho, GUIStyle estilo)
    {
        float alto = estilo.CalcHeight(new GUIContent(contenido), ancho - 14);
        GUI.Label(new Rect(14, y, ancho - 14, alto), contenido, estilo);
        return y + alto + 12;
    }

    /// <summary>
    /// Each row is at least 46 units tall. The icon and the text are both centered vertically in
    /// it, and the row returns with a 10-unit gap.
    /// </summary>
    private float ConIcono(Texture2D icono, string contenido, float y, float ancho, GUIStyle estilo)
    {
        float alto = estilo.CalcHeight(new GUIContent(contenido), ancho - 110);
        float h = Mathf.Max(46, alto);
        GUI.DrawTexture(new Rect(14, y + h / 2f - 22, 80, 44), icono, ScaleMode.ScaleToFit);
        GUI.Label(new Rect(104, y + (h - alto) / 2f, ancho - 110, alto), contenido, estilo);
        return y + h + 10;
    }

    // ==================================================================
    // opciones
    // ==================================================================
    private void DibujarOpciones()
    {
        // Options panel at a fixed height with five switches, each 56 units below the previous
        // one.
        Rect z = Ocupar(new Rect(AnchoVirtual - 530, 140, 480, 442));
        GUI.DrawTexture(z, Sprites.Liso(new Color(0.05f, 0.05f, 0.08f, 0.96f)));
        GUI.DrawTexture(new Rect(z.x, z.y, z.width, 3), Sprites.Liso(Juego.ColorOro));

        DibujarNitido(TituloPixel("OPCIONES", 3.2f, true), z.x + 22, z.y + 16);
        if (GUI.Button(new Rect(z.xMax - 46, z.y + 14, 32, 28), "X", botonInicio)) subMenu = SubMenu.Ninguno;

        float y = z.y + 84;
        GUIStyle fil = new GUIStyle(texto) { fontSize = 17 };
        GUI.Label(new Rect(z.x + 24, y + 6, 260, 26), "Pantalla completa", fil);
        // Each switch shows its current value and uses the green style when on; a click flips the
        // setting at once.
        if (GUI.Button(new Rect(z.xMax - 164, y, 140, 36), Screen.fullScreen ? "SÍ" : "NO", Screen.fullScreen ? botonVerdeInicio : botonInicio))
            Screen.fullScreen = !Screen.fullScreen;

        y += 56;
        GUI.Label(new Rect(z.x + 24, y + 6, 260, 26), "Música", fil);
        if (GUI.Button(new Rect(z.xMax - 164, y, 140, 36), Musica.Encendida ? "SÍ" : "NO", Musica.Encendida ? botonVerdeInicio : botonInicio))
            Musica.Encendida = !Musica.Encendida;

        y += 56;
        GUI.Label(new Rect(z.x + 24, y + 6, 260, 26), "Efectos de sonido", fil);
        if (GUI.Button(new Rect(z.xMax - 164, y, 140, 36), Sonidos.Encendidos ? "SÍ" : "NO", Sonidos.Encendidos ? botonVerdeInicio : botonInicio))
            Sonidos.Encendidos = !Sonidos.Encendidos;

        y += 56;
        GUI.Label(new Rect(z.x + 24, y + 6, 260, 26), "Mostrar ayudas en el juego", fil);
        // Writes through the MostrarAyudas property, so the change goes to PlayerPrefs right away.
        if (GUI.Button(new Rect(z.xMax - 164, y, 140, 36), MostrarAyudas ? "SÍ" : "NO", MostrarAyudas ? botonVerdeInicio : botonInicio))
            MostrarAyudas = !MostrarAyudas;

        y += 56;
        GUI.Label(new Rect(z.x + 24, y + 6, 260, 26), "Partida guardada", fil);
        bool hay = J.HayPartidaGuardada;
        // The button is drawn even with no save, but the click only opens the delete confirmation
        // when J.HayPartidaGuardada is true.
        if (GUI.Button(new Rect(z.xMax - 164, y, 140, 36), hay ? "BORRAR" : "NO HAY", hay ? botonInicio : botonApagadoInicio) && hay)
            subMenu = SubMenu.ConfirmarBorrar;
    }

    /// <summary>
    /// Modal dialog over a darkened screen with a red top line. The accept button runs the given
    /// action; "NO" goes back the same way Esc does in Update.
    /// </summary>
    private void DibujarConfirmar(string titulo, string cuerpoTexto, string aceptar, System.Action alAceptar)
    {
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, 0.6f)));
        Rect c = Ocupar(new Rect(AnchoVirtual / 2f - 250f, 250f, 500f, 220f));
        GUI.DrawTexture(c, Sprites.Liso(new Color(0.05f, 0.05f, 0.08f, 0.98f)));
        GUI.DrawTexture(new Rect(c.x, c.y, c.width, 3), Sprites.Liso(Juego.ColorMalo));

        GUIStyle t = new GUIStyle(textoGrande) { alignment = TextAnchor.MiddleCenter };
        GUI.Label(new Rect(c.x, c.y + 20, c.width, 34), titulo, t);
        GUIStyle cu = new GUIStyle(textoCentrado) { wordWrap = true };
        GUI.Label(new Rect(c.x + 24, c.y + 62, c.width - 48, 60), cuerpoTexto, cu);

        if (GUI.Button(new Rect(c.x + 24, c.yMax - 62, 220, 42), aceptar, botonVerdeInicio)) alAceptar();
        if (GUI.Button(new Rect(c.xMax - 244, c.yMax - 62, 220, 42), "NO (Esc)", botonInicio))
            subMenu = subMenu == SubMenu.ConfirmarBorrar ? SubMenu.Opciones : SubMenu.Ninguno;
    }
    /// <summary>
    /// Whole-percent formatting, the same rounding as the Porc local function in Efecto.
    /// </summary>
    internal static string Porcentaje(float f) => Mathf.RoundToInt(f * 100f) + "%";
    /// <summary>
    /// Percentage with one optional decimal, the same format as Dec in Efecto.
    /// </summary>
    internal static string PorcentajeDecimal(float f) => (f * 100f).ToString("0.#") + "%";

    // ==================================================================
    // pausa
    // ==================================================================
    private void Pausar(bool valor)
    {
        // A timeScale of 0 freezes gameplay and Time.time, so everything animated here from
        // Time.time (blinking, fades, error timers) freezes as well.
        pausa = valor;
        Time.timeScale = valor ? 0f : 1f;
    }

    /// <summary>
    /// Pause screen. It reuses BotonMenu, so its buttons publish rectangles under "pausa_*" keys.
    /// </summary>
    private void DibujarPausa()
    {
        GUI.DrawTexture(new Rect(0, 0, AnchoVirtual, AltoVirtual), Sprites.Liso(new Color(0, 0, 0, 0.65f)));
        Texture2D tinta = TituloPixel("PAUSA", 6.0f, true);
        // The title is centered using its virtual width, the texture width divided by escala.
        DibujarNitido(tinta, AnchoVirtual / 2f - tinta.width / escala / 2f, AltoVirtual / 2f - 210f);

        float ancho = 360f, alto = 56f;
        float x = AnchoVirtual / 2f - ancho / 2f;
        float y = AltoVirtual / 2f - 90f;
        // Both the resume and the menu buttons go through Pausar(false), so time is running again
        // before Juego takes over.
        if (BotonMenu("pausa_seguir", new Rect(x, y, ancho, alto), "SEGUIR JUGANDO", null, true)) Pausar(false);
        y += alto + 10f;
        if (BotonMenu("pausa_menu", new Rect(x, y, ancho, alto), "MENÚ PRINCIPAL", "Tu agencia se guarda", false))
        { Pausar(false); J.VolverAlMenu(); }
        y += alto + 10f;
        if (BotonMenu("pausa_salir", new Rect(x, y, ancho, alto), "SALIR DEL JUEGO", "Tu agencia se guarda", false))
        { J.Guardar(); Application.Quit(); }
    }
}
