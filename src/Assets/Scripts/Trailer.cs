/*
 * Records a scripted gameplay trailer. A coroutine script drives the game through a fixed sequence
 * of scenes with a simulated cursor. Meanwhile LateUpdate saves one PNG per frame into a frames
 * folder while recording, and occasional clean screenshots into a captures folder.
 * Time.captureFramerate fixes the time step, and the private reloj clock, advanced in Update,
 * times every caption, wipe, ripple, coin and the end card. OnGUI repaints all overlays into a
 * PantallaPixel canvas in a fixed layer order, except during a clean capture. At the end the
 * script writes an event log keyed by frame number, the capture list and the frame info, then
 * quits.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Produce el trailer del juego: juega un guion sobre la partida (pulir, regatear,
/// llamar a los contactos, comprar en la subasta, mejorar y vender), guarda cada
/// cuadro y algunas capturas, y dibuja encima leyendas, barridos, el cursor y el cartel final.
/// </summary>
public class Trailer : MonoBehaviour
{
    /// <summary>
    /// Passed to Time.captureFramerate and written to info.txt, so a frame number in eventos.txt
    /// divided by 30 gives its time; for example, frame 450 is 15 s into the recording.
    /// </summary>
    const int CuadrosPorSegundo = 30;

    /// <summary>
    /// Dark base used by the wipes, the opening cover and the caption plate's dithered fill;
    /// NocheClara is its lighter partner in that fill.
    /// </summary>
    static readonly Color Noche = new(0.06f, 0.05f, 0.11f);
    static readonly Color NocheClara = new(0.14f, 0.11f, 0.23f);
    /// <summary>
    /// Outline and golds come from the ArtePixelUI palette so the overlays share the interface's
    /// colours.
    /// </summary>
    static readonly Color Contorno = ArtePixelUI.Contorno;
    static readonly Color Oro = ArtePixelUI.Oro;
    static readonly Color OroLuz = ArtePixelUI.OroLuz;
    static readonly Color OroSombra = ArtePixelUI.OroSombra;

    // La flecha del cursor: X es el contorno, # el relleno.
    static readonly string[] FormaCursor =
    {
        "X..........",
        "XX.........",
        "X#X........",
        "X##X.......",
        "X###X......",
        "X####X.....",
        "X#####X....",
        "X######X...",
        "X#######X..",
        "X########X.",
        "X#####XXXXX",
        "X##X##X....",
        "X#X.X##X...",
        "XX..X##X...",
        "X....X##X..",
        ".....X##X..",
        "......XX...",
    };

    // La noche del fondo final: una rampa escalonada de colores, no un degradé.
    static readonly Color[] PaletaNoche =
    {
        new(0.035f, 0.03f, 0.07f),
        new(0.07f, 0.055f, 0.14f),
        new(0.12f, 0.085f, 0.22f),
        new(0.19f, 0.12f, 0.31f),
        new(0.29f, 0.17f, 0.4f),
    };

    /// <summary>
    /// Set in Start from Juego.Instancia; every scene of the script reads and changes game state
    /// through it.
    /// </summary>
    Juego J;
    /// <summary>
    /// The Interfaz on the same GameObject; it receives the fake cursor position and supplies
    /// button rectangles and its UI scale.
    /// </summary>
    Interfaz ui;

    /// <summary>
    /// Root output folder: the value after -salida on the command line, or else a trailer folder
    /// under persistentDataPath; the subfolders and the three text files go here.
    /// </summary>
    string carpeta;
    string carpetaCuadros, carpetaCapturas;
    /// <summary>
    /// Number of the next recorded frame; it names the frame files and stamps every event, and its
    /// final value is the frame count in info.txt.
    /// </summary>
    int cuadro;
    /// <summary>
    /// True from the first recorded frame until the script ends; it gates frame saving, event
    /// logging, level-up stamps and the opening cover.
    /// </summary>
    bool grabando;
    /// <summary>
    /// Value of reloj when recording started; DibujarApertura measures its 0.6 s opening from here.
    /// </summary>
    float grabacionDesde;

    // Reloj propio: avanza con el tiempo de juego, cuadro a cuadro.
    float reloj;
    /// <summary>
    /// Cursor position in screen pixels with the origin at the top left, the same space AGui and
    /// Boton return; drawing divides it by P.tam.
    /// </summary>
    Vector2 cursor;
    bool cursorVisible;
    /// <summary>
    /// Update lowers it at 7 per second, so after a click it stays above the 0.35 threshold used by
    /// DibujarCursor for about 0.09 s.
    /// </summary>
    float apretado;          // 1 al apretar, vuelve a 0 (se muestra la flecha hundida)

    /// <summary>
    /// Current caption and its reloj window; a new Leyenda call replaces the previous caption at
    /// once.
    /// </summary>
    string leyenda;
    float leyendaDesde, leyendaHasta;

    // Barrido de escena: cubre la pantalla de losetas y luego la descubre.
    const float DuracionBarrido = 0.4f;
    /// <summary>
    /// Tells which half of the wipe is playing; barridoDesde is the start of that half, and -1
    /// means no wipe is drawn.
    /// </summary>
    bool cubriendo;
    float barridoDesde = -1f;

    // Final
    bool cartelFinal;
    /// <summary>
    /// reloj at the start of the end card; every end card timing below is in seconds after this.
    /// </summary>
    float cartelDesde;
    /// <summary>
    /// Vertical centre row, in canvas pixels, of the end card button and of the burst from its
    /// click.
    /// </summary>
    const int AltoBotonFinal = 300;
    /// <summary>
    /// End card timeline in seconds: the car reaches the platform at 0.5, the button opens at 1.55,
    /// it is clicked at 3.2 and recording stops at 5.6.
    /// </summary>
    const float LlegaAuto = 0.5f, ApareceBoton = 1.55f, ClickFinal = 3.2f, DuracionCartel = 5.6f;

    /// <summary>
    /// Screenshot name to save in the next LateUpdate, set by Captura; that frame saves only the
    /// screenshot, not a numbered frame.
    /// </summary>
    string capturaPendiente;
    /// <summary>
    /// While true, OnGUI draws nothing and the interface gets no fake cursor, so the screenshot
    /// shows the bare game.
    /// </summary>
    bool limpio;

    /// <summary>
    /// Level seen on the previous Update; a rise while recording starts the stamp at nivelDesde,
    /// and the initial -100 keeps the stamp hidden until then.
    /// </summary>
    int nivelAnterior;       // Subida de nivel de agencia en curso
    float nivelDesde = -100f;
    string nivelNombre = "";

    /// <summary>
    /// Overlay canvas, created in OnGUI and recreated when the screen size no longer suits it.
    /// </summary>
    PantallaPixel P;
    /// <summary>
    /// Event lines are written as frame number plus type; capture names are listed in the order
    /// taken; both go to text files at the end.
    /// </summary>
    readonly List<string> eventos = new(), capturas = new();
    /// <summary>
    /// A separately seeded generator for the coin bursts, so drawing coins consumes no values from
    /// UnityEngine.Random, which the script choices use.
    /// </summary>
    readonly System.Random azarAdornos = new(7);
    readonly List<Moneda> monedas = new();
    /// <summary>
    /// Click ripples, each holding its tip in screen pixels and its birth time; DibujarOndas
    /// removes each one after its last ring step.
    /// </summary>
    readonly List<(Vector2 punta, float nacio)> ondas = new();
    /// <summary>
    /// Star field, built on the first end card frame and reused afterwards.
    /// </summary>
    Estrella[] estrellas;

    /// <summary>
    /// Seeds UnityEngine.Random with a fixed value and fixes the capture frame rate before anything
    /// runs, so Random draws repeat from run to run and each frame advances game time by exactly
    /// 1/30 s.
    /// </summary>
    void Awake()
    {
        Random.InitState(20261108);
        Time.captureFramerate = CuadrosPorSegundo;
        carpeta = Argumento("-salida") ?? Path.Combine(Application.persistentDataPath, "trailer");
        carpetaCuadros = Path.Combine(carpeta, "cuadros");
        carpetaCapturas = Path.Combine(carpeta, "capturas");
        // CreateDirectory also creates the missing root folder, and does nothing if the folder
        // already exists.
        Directory.CreateDirectory(carpetaCuadros);
        Directory.CreateDirectory(carpetaCapturas);
    }

    /// <summary>
    /// Fetches the game and the interface, then starts the script; Start runs after the Awake calls
    /// of the scene's objects.
    /// </summary>
    void Start()
    {
        J = Juego.Instancia;
        ui = GetComponent<Interfaz>();
        StartCoroutine(Guion());
    }

    /// <summary>
    /// Returns the argument after the first case-insensitive match of nombre, so "-salida out"
    /// gives "out". The loop stops one short of the end, so a flag given last yields null, as does
    /// a missing flag.
    /// </summary>
    static string Argumento(string nombre)
    {
        var a = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < a.Length - 1; i++)
            if (string.Equals(a[i], nombre, System.StringComparison.OrdinalIgnoreCase))
                return a[i + 1];
        return null;
    }

    // ------------------------------------------------------------------ reloj y cursor

    void Update()
    {
        // reloj advances with scaled deltaTime, so it stops while Captura sets timeScale to 0, and
        // all overlay animations freeze with the game.
        reloj += Time.deltaTime;
        apretado = Mathf.MoveTowards(apretado, 0f, Time.deltaTime * 7f);
        // The interface's fake cursor is in its unscaled units, hence the division by Escala, kept
        // at least 0.01 to avoid dividing by zero; null hides it when the cursor is off or a clean
        // capture is running.
        if (ui != null)
            ui.cursorFalso = (!cursorVisible || limpio)
                ? null
                : cursor / Mathf.Max(0.01f, ui.Escala);

        // Cuando la partida sube de nivel de agencia, se anota y se muestra la estampa.
        if (J != null && !J.enMenu)
        {
            var nivel = J.NivelAgencia;
            // Only a rise counts, and nivelAnterior follows the level every frame, so one level-up
            // triggers one stamp; rises seen while not recording are absorbed silently.
            if (nivel > nivelAnterior && grabando)
            {
                Evento("nivel");
                nivelDesde = reloj;
                // The level is clamped into the name table, so a level beyond the last entry shows
                // the last name.
                nivelNombre = Catalogo.NombreNivel[Mathf.Clamp(nivel, 0, Catalogo.NombreNivel.Length - 1)].ToUpperInvariant();
            }
            nivelAnterior = nivel;
        }
    }

    // Lo último en cada cuadro: se guarda la captura pendiente o el cuadro de la grabación.
    void LateUpdate()
    {
        // A pending screenshot takes over this frame: the counter does not advance, so the clean
        // frame is absent from the numbered sequence, which stays without gaps.
        if (capturaPendiente != null)
        {
            ScreenCapture.CaptureScreenshot(Path.Combine(carpetaCapturas, capturaPendiente + ".png"));
            capturas.Add(capturaPendiente);
            capturaPendiente = null;
            return;
        }

        if (!grabando) return;

        // Names are padded to five digits, so frame 42 becomes cuadro_00042.png; this keeps
        // lexical order up to frame 99999.
        ScreenCapture.CaptureScreenshot(
            Path.Combine(carpetaCuadros, "cuadro_" + cuadro.ToString("00000") + ".png"));
        cuadro++;
    }

    /// <summary>
    /// Events are logged only while recording, tagged with the number of the frame about to be
    /// saved.
    /// </summary>
    void Evento(string tipo) { if (grabando) eventos.Add(cuadro + " " + tipo); }

    // ------------------------------------------------------------------ guion

    IEnumerator Guion()
    {
        // Los primeros cuadros son antes de grabar: la pantalla ya está lista.
        yield return null;
        yield return null;

        // Recording begins here: the level baseline resets, the opening cover times itself from
        // grabacionDesde, and the cursor appears at a fixed spot on the right.
        nivelAnterior = 0;
        grabando = true;
        grabacionDesde = reloj;
        cursor = new Vector2(Screen.width * 0.8f, Screen.height * 0.62f);
        cursorVisible = true;

        // 1. Título: el cursor pasa por el menú y empieza una partida nueva.
        yield return new WaitForSeconds(1.4f);
        yield return Captura("01_pantalla_inicio");
        yield return MoverCursor(Boton("menu_ayuda"), 0.8f);
        yield return new WaitForSeconds(0.35f);
        yield return MoverCursor(Boton("menu_nueva"), 0.45f);
        yield return new WaitForSeconds(0.3f);
        // The menu click is only shown; the game itself starts after the wipe has covered the
        // screen.
        yield return Click(Boton("menu_nueva"), null, "click");

        // 2. La partida viene con un garaje de barrio.
        yield return Cubrir();
        J.ArrancarPartida(true);
        var heroe = PrepararGaraje();
        yield return null;
        Descubrir();

        Leyenda("ARRANCÁS CON UN GARAJE DE BARRIO", 3.4f);
        yield return new WaitForSeconds(0.6f);
        yield return MoverCursor(AGui(heroe.transform.position), 0.7f);
        // The click action sends the player walking to the car; HastaQue caps the wait at 2.6 s
        // even if the player never arrives.
        yield return Click(AGui(heroe.transform.position), () => J.jugador.IrHacia(heroe.transform.position, null));
        yield return HastaQue(() => J.jugador.EstaCercaDe(heroe.transform.position), 2.6f);
        yield return new WaitForSeconds(0.3f);

        // 3. Pulir hasta que brille, siempre clickeando el auto.
        StartCoroutine(Encuadrar(heroe.transform.position + new Vector3(0.2f, -0.5f, 0f), 3.3f, 1f));
        Leyenda("CLICKEÁ. PULÍ. HACELO BRILLAR.", 4.2f);
        yield return new WaitForSeconds(0.5f);
        var vueltas = 0;
        while (!heroe.EstaImpecable && vueltas++ < 45)
        {
            var donde = AGui(heroe.transform.position) + Temblor(14f);
            yield return MoverCursor(donde, 0.05f);
            yield return Click(donde, () => J.PrepararAuto(heroe));
            yield return new WaitForSeconds(0.12f);
        }
        yield return new WaitForSeconds(0.9f);
        yield return Captura("02_pulir");
        yield return new WaitForSeconds(0.3f);

        // 4. Regateo con un cliente y venta del auto pulido.
        StartCoroutine(Encuadrar(new Vector3(3.6f, 1.2f, 0f), 4.5f, 0.9f));
        // The customer is tuned for the shot: budget 7% above the car's apparent value, first
        // offer 66% of that budget. A value of 10000 gives a budget of 10700 and an offer of 7062.
        var cliente = J.TraerClientePara(heroe, J.salon.Puerta);
        cliente.velocidad = 5.2f;
        cliente.presupuestoMaximo = Mathf.RoundToInt(heroe.datos.ValorAparente * 1.07f);
        cliente.oferta = Mathf.RoundToInt(cliente.presupuestoMaximo * 0.66f);
        // Patience and waiting time are raised for the haggling round that follows.
        cliente.paciencia = cliente.pacienciaInicial = 16;
        cliente.esperaInicial = cliente.esperaRestante = 90f;
        yield return HastaQue(() => cliente.EstaEsperando, 4.5f);
        yield return new WaitForSeconds(0.25f);
        Leyenda("REGATEÁ CADA PESO...", 3.3f);
        // Six haggle clicks; only the first travels slowly, the rest are 0.08 s hops around the
        // customer.
        for (int i = 0; i < 6; i++)
        {
            var donde = AGui(cliente.transform.position) + Temblor(6f);
            yield return MoverCursor(donde, i == 0 ? 0.45f : 0.08f);
            yield return Click(donde, () => J.RegatearCon(cliente));
            yield return new WaitForSeconds(0.38f);
        }
        yield return new WaitForSeconds(0.6f);
        Leyenda("...PERO NO TE PASES", 2.4f);
        yield return new WaitForSeconds(0.5f);
        yield return Captura("03_regateo");
        yield return MoverCursor(Boton("vender"), 0.5f);
        yield return new WaitForSeconds(0.15f);
        // The position is taken before the sale so the coins burst from where the car stood when
        // it was sold.
        var dondeHeroe = heroe.transform.position;
        yield return Click(Boton("vender"), () => J.Vender(cliente, false), "venta");
        Monedas(dondeHeroe);
        yield return new WaitForSeconds(1.5f);

        // 5. Los contactos: se llama por teléfono hasta conseguir una ganga.
        J.jugador.velocidad = 9f;
        J.jugador.IrHacia(J.salon.Telefono, null);
        StartCoroutine(Encuadrar(new Vector3(-7.8f, -3.3f, 0f), 3.6f, 1.1f));
        Leyenda("LLAMÁ A TUS CONTACTOS. CONSEGUÍ GANGAS.", 4.4f);
        yield return HastaQue(() => J.jugador.EstaCercaDe(J.salon.Telefono), 2.6f);
        J.jugador.velocidad = 4.2f;
        yield return MoverCursor(AGui(J.salon.Telefono), 0.4f);
        vueltas = 0;
        // Calls repeat until a bargain appears, at most 20 times; the ganga event is logged inside
        // the click action on the call that produced it.
        while (J.ganga == null && vueltas++ < 20)
        {
            var donde = AGui(J.salon.Telefono) + Temblor(6f);
            yield return MoverCursor(donde, 0.05f);
            yield return Click(donde, () => { J.Llamar(J.salon.GetComponentInChildren<TelefonoMarca>()); if (J.ganga != null) Evento("ganga"); });
            yield return new WaitForSeconds(0.14f);
        }
        yield return new WaitForSeconds(1.1f);

        // 6. Subasta: se compra la ganga y el auto sin falla, esquivando el que la tiene.
        StartCoroutine(Encuadrar(new Vector3(0f, -0.3f, 0f), 8.3f, 0.7f));
        // Money is topped up to at least 9000 and never lowered, giving funds for the auction
        // purchases.
        J.plata = System.Math.Max(J.plata, 9000L);
        J.FijarNivelMejora("mecanico", 1);
        J.RenovarSubasta();
        // Lot 1 is forced to hide a fault and lot 0 to have none, matching the scene where the
        // cursor lingers over lot 1 and buys lot 0; the count checks skip these assignments when
        // the auction is short.
        if (J.subasta.Count > 1) J.subasta[1].auto.tieneFalla = true;
        if (J.subasta.Count > 0) J.subasta[0].auto.tieneFalla = false;
        yield return new WaitForSeconds(0.5f);
        ui.AbrirSubasta();
        // Two frames pass after opening the panel before Boton reads its button rectangles.
        yield return null; yield return null;
        Leyenda("COMPRÁ BARATO EN LA SUBASTA", 3f);
        yield return MoverCursor(Boton("comprar_ganga"), 0.7f);
        yield return new WaitForSeconds(0.25f);
        yield return Click(Boton("comprar_ganga"), () => J.Comprar(J.ganga), "compra");
        yield return new WaitForSeconds(0.9f);
        Leyenda("OJO CON LAS FALLAS ESCONDIDAS", 3f);
        yield return null;
        // The offset is in scaled UI units, moving the cursor 380 units left of lot 1's buy
        // button, onto the lot rather than the button.
        yield return MoverCursor(Boton("comprar_1") + new Vector2(-380 * ui.Escala, 8 * ui.Escala), 0.6f);
        yield return new WaitForSeconds(1.1f);
        yield return Captura("04_subasta");
        yield return MoverCursor(Boton("comprar_0"), 0.5f);
        yield return new WaitForSeconds(0.2f);
        yield return Click(Boton("comprar_0"), () => J.Comprar(J.subasta[0]), "compra");
        yield return new WaitForSeconds(0.8f);

        // 7. Las mejoras y los empleados.
        ui.CerrarPaneles();
        // Funds topped up again, to at least 26000, for four upgrade purchases.
        J.plata = System.Math.Max(J.plata, 26000L);
        // The list is scrolled to the top here and to 170 later so the second pair of entries is
        // reachable; two frames follow each change before their buttons are read.
        ui.DesplazarMejoras(0f);
        ui.AbrirMejoras();
        yield return null; yield return null;
        Leyenda("MEJORÁ TU CLICK. CONTRATÁ EMPLEADOS.", 5.2f);
        foreach (var id in new[] { "pulidora", "manos" })
        {
            yield return MoverCursor(Boton("mejora_" + id), 0.45f);
            yield return new WaitForSeconds(0.15f);
            yield return Click(Boton("mejora_" + id), () => J.ComprarMejora(Mejoras.Buscar(id)), "mejora");
            yield return new WaitForSeconds(0.35f);
        }
        ui.DesplazarMejoras(170f);
        yield return null; yield return null;
        foreach (var id in new[] { "lavador", "vendedor" })
        {
            yield return MoverCursor(Boton("mejora_" + id), 0.45f);
            yield return new WaitForSeconds(0.15f);
            yield return Click(Boton("mejora_" + id), () => J.ComprarMejora(Mejoras.Buscar(id)), "mejora");
            yield return new WaitForSeconds(0.4f);
        }
        yield return new WaitForSeconds(0.4f);
        yield return Captura("05_mejoras");
        ui.CerrarPaneles();
        yield return new WaitForSeconds(0.3f);
        // The cursor leaves toward the lower right before it is hidden, since the montage that
        // follows has no clicks.
        yield return MoverCursor(new Vector2(Screen.width * 0.9f, Screen.height * 0.9f), 0.5f);
        cursorVisible = false;

        // 8. Los lugares del salón se llenan de autos de lujo y se venden solos.
        Leyenda("DEL GARAJE DE BARRIO...", 2.8f);
        // The showroom upgrade is set to level 5, then each empty slot up to LugaresMaximos gets a
        // luxury car, one every 0.22 s, each logged as a purchase.
        J.FijarNivelMejora("salon", 5);

        for (int i = 0; i < Catalogo.LugaresMaximos; i++)
        {
            if (J.autosEnLugar[i] != null) continue;
            J.PonerAutoEn(AutoDeLujo(), i);
            Evento("compra");
            yield return new WaitForSeconds(0.22f);
        }

        // Lifetime sales are forced up, never down, to at least 23500 before the first two sales
        // and 146000 before the last two; any agency level-up that follows is caught and stamped
        // by Update.
        J.totalVentas = System.Math.Max(J.totalVentas, 23500L);
        yield return Venta(4.5f);
        yield return Venta(4.5f);
        J.totalVentas = System.Math.Max(J.totalVentas, 146000L);
        Leyenda("...AL IMPERIO AUTOMOTOR", 3.6f);
        yield return Venta(5f);
        yield return Venta(5f);

        // 9. Final: el cartel.
        yield return new WaitForSeconds(0.6f);
        yield return Captura("06_imperio");
        yield return new WaitForSeconds(1.4f);
        // The end card starts here; from now on DibujarCartelFinal covers the game and the script
        // only waits.
        cartelFinal = true;
        cartelDesde = reloj;
        Evento("logo");
        yield return new WaitForSeconds(ClickFinal);
        Evento("click mejora");
        // The click ripple is placed where the end card arrow's tip is at ClickFinal; the tip is
        // in canvas pixels, so it is multiplied by P.tam into the screen pixels that ripples
        // store.
        ondas.Add((PuntaCursorFinal(ClickFinal) * P.tam, reloj));
        // The remaining 2.4 s bring the card to DuracionCartel in total.
        yield return new WaitForSeconds(DuracionCartel - ClickFinal);

        // Cortar y escribir los datos.
        grabando = false;
        File.WriteAllLines(Path.Combine(carpeta, "eventos.txt"), eventos);
        File.WriteAllLines(Path.Combine(carpeta, "capturas.txt"), capturas);
        // info.txt holds four lines: frame count, frames per second, screen width and screen
        // height.
        File.WriteAllText(Path.Combine(carpeta, "info.txt"),
            "cuadros " + cuadro + "\ncuadros_por_segundo " + CuadrosPorSegundo +
            "\nancho " + Screen.width + "\nalto " + Screen.height + "\n");

        // Fixed-step capture is released so the closing frames run at normal speed.
        Time.captureFramerate = 0;
        for (int i = 0; i < 10; i++) yield return null;   // que las últimas capturas terminen de escribirse
        Application.Quit();
    }

    // ------------------------------------------------------------------ escenario

    Auto PrepararGaraje()
    {
        // A worn car goes in slot 0 and the featured car in slot 2, with several upgrade levels
        // preset; the slot 2 car is returned and used through the polish, haggle and sale scenes.
        J.PonerAutoEn(new DatosAuto { modelo = 0, color = 6, estado = 0.45f, kilometros = 164000, preparacion = 0.20f, tieneFalla = false, precioCompra = 900 }, 0);
        var heroe = J.PonerAutoEn(new DatosAuto { modelo = 1, color = 0, estado = 0.58f, kilometros = 132000, preparacion = 0f, tieneFalla = false, precioCompra = 1700 }, 2);
        J.FijarNivelMejora("pulidora", 1);
        J.FijarNivelMejora("manos", 2);
        J.FijarNivelMejora("labia", 4);
        J.FijarNivelMejora("agenda", 4);
        return heroe;
    }

    /// <summary>
    /// Builds a random fault-free car from models 3 to 10, nearly new and with low mileage; 60% are
    /// fully prepared, the rest 0.5 to 0.9. Its purchase price is 78% of the catalogue value, so a
    /// value of 50000 gives 39000.
    /// </summary>
    DatosAuto AutoDeLujo()
    {
        int[] modelos = { 3, 4, 5, 6, 7, 8, 9, 10 };
        var d = new DatosAuto
        {
            modelo = modelos[Random.Range(0, modelos.Length)],
            color = Random.Range(0, Catalogo.ColoresAuto.Length),
            estado = Random.Range(0.8f, 1f),
            kilometros = Random.Range(2000, 60000),
            preparacion = Random.value < 0.6f ? 1f : Random.Range(0.5f, 0.9f),
            tieneFalla = false,
        };
        d.precioCompra = Mathf.RoundToInt(Catalogo.Valor(d.Modelo, d.estado, 0f, false) * 0.78f);
        return d;
    }

    /// <summary>
    /// Sells one showroom car through a fast customer. Starting at a random slot, it searches
    /// cyclically for an occupied slot whose car has no interested customer: with 6 slots and start
    /// 4 it checks 4, 5, 0, 1, 2, 3. If none qualifies, the random start is kept, and an empty slot
    /// ends the call at once.
    /// </summary>
    IEnumerator Venta(float espera)
    {
        var lugar = Random.Range(0, Catalogo.LugaresMaximos);
        for (int i = 0; i < Catalogo.LugaresMaximos; i++) if (J.autosEnLugar[(lugar + i) % Catalogo.LugaresMaximos] != null && J.autosEnLugar[(lugar + i) % Catalogo.LugaresMaximos].interesado == null) { lugar = (lugar + i) % Catalogo.LugaresMaximos; break; }
        var auto = J.autosEnLugar[lugar];
        if (auto == null) yield break;
        var cliente = J.TraerClientePara(auto, J.salon.Puerta);
        cliente.velocidad = 7f;
        cliente.esperaInicial = cliente.esperaRestante = 60f;
        // The offer is set at 95% of the budget, so a budget of 40000 gives 38000.
        cliente.oferta = Mathf.RoundToInt(cliente.presupuestoMaximo * 0.95f);
        // Waits until the customer is waiting or gone, up to espera seconds; on timeout with the
        // customer still present and still wanting the car, the sale below goes ahead.
        yield return HastaQue(() => cliente == null || cliente.EstaEsperando, espera);
        // El cliente puede haberse ido o haber perdido el auto que quería.
        if (cliente == null || cliente.autoDeseado == null) yield break;
        var donde = auto.transform.position;
        J.Vender(cliente, true);
        Evento("venta");
        Monedas(donde);
        yield return new WaitForSeconds(0.45f);
        // The sold slot is refilled after a short pause so the next sale finds cars on display.
        if (J.autosEnLugar[lugar] == null) J.PonerAutoEn(AutoDeLujo(), lugar);
    }

    // ------------------------------------------------------------------ guion auxiliar

    static WaitForSeconds Esperar(float segundos) => new(segundos);

    /// <summary>
    /// Checks the condition before each frame, so an already true condition costs no frame. The
    /// limit is measured in reloj, which is game time and pauses with timeScale 0.
    /// </summary>
    IEnumerator HastaQue(System.Func<bool> condicion, float limite)
    {
        var desde = reloj;
        while (!condicion() && reloj - desde < limite) yield return null;
    }

    /// <summary>
    /// A random offset in a square of plus or minus pixeles, scaled by screen height against 1080;
    /// 14 px becomes up to 28 px on a 2160-pixel-high screen.
    /// </summary>
    Vector2 Temblor(float pixeles) =>
        new Vector2(Random.Range(-pixeles, pixeles), Random.Range(-pixeles, pixeles)) * (Screen.height / 1080f);

    /// <summary>
    /// Flips the y of a screen point into GUI space; a point at screen y 200 on a 1080-high screen
    /// gives GUI y 880.
    /// </summary>
    Vector2 AGui(Vector3 mundo)
    {
        var p = (Vector2)J.camara.WorldToScreenPoint(mundo);
        return new Vector2(p.x, Screen.height - p.y);   // coordenadas de GUI: origen arriba a la izquierda
    }

    /// <summary>
    /// Button rectangles are stored in the interface's unscaled units, so their centre is
    /// multiplied by Escala. A missing key logs a warning and returns the current cursor, so the
    /// script continues without moving.
    /// </summary>
    Vector2 Boton(string clave)
    {
        if (ui != null && ui.botones.TryGetValue(clave, out var r))
            return r.center * ui.Escala;
        Debug.LogWarning("Trailer: no se encontró el botón " + clave);
        return cursor;
    }

    // Lleva el cursor al destino con aceleración y frenado, en un arco leve hacia un lado.
    IEnumerator MoverCursor(Vector2 destino, float duracion)
    {
        var desde = cursor;
        var normal = new Vector2(-(destino - desde).y, (destino - desde).x).normalized;
        var arco = Mathf.Min(40f, (destino - desde).magnitude * 0.12f) * (Screen.height / 1080f);
        for (float t = 0; t < duracion;)
        {
            t += Time.deltaTime;
            float paso = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / Mathf.Max(0.0001f, duracion)));
            cursor = Vector2.Lerp(desde, destino, paso) + normal * Mathf.Sin(paso * Mathf.PI) * arco;
            yield return null;
        }
        cursor = destino;
    }

    // Un clic: la flecha se hunde, nace una onda y se ejecuta la acción.
    IEnumerator Click(Vector2 donde, System.Action accion, string tipo = "click")
    {
        cursor = donde;
        apretado = 1f;
        ondas.Add((donde, reloj));
        Evento(tipo == "click" ? "click" : "click " + tipo);
        accion?.Invoke();
        yield return Esperar(0.05f);
    }

    /// <summary>
    /// Eases the camera position and orthographic size from their values at the call, with z fixed
    /// at -10; on the final frame Clamp01 brings k to exactly 1, so the camera lands on the target.
    /// </summary>
    IEnumerator Encuadrar(Vector3 centro, float tamano, float duracion)
    {
        var desdePos = J.camara.transform.position;
        var desdeTam = J.camara.orthographicSize;
        var hasta = new Vector3(centro.x, centro.y, -10f);
        for (float t = 0; t < duracion;)
        {
            t += Time.deltaTime;
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / duracion));
            J.camara.transform.position = Vector3.Lerp(desdePos, hasta, k);
            J.camara.orthographicSize = Mathf.Lerp(desdeTam, tamano, k);
            yield return null;
        }
    }

    /// <summary>
    /// Also resets leyendaDesde, which restarts the plate opening and the typing in DibujarLeyenda.
    /// </summary>
    void Leyenda(string texto, float duracion)
    {
        leyenda = texto;
        leyendaDesde = reloj;
        leyendaHasta = reloj + duracion;
        Evento("leyenda");
    }

    // El barrido cubre la pantalla; la escena nueva se arma debajo y Descubrir la revela.
    IEnumerator Cubrir()
    {
        // The extra frame after the wipe time gives DibujarBarrido a fully covered frame before
        // the caller changes the scene.
        cubriendo = true;
        barridoDesde = reloj;
        Evento("barrido");
        yield return Esperar(DuracionBarrido);
        yield return null;
    }
    /// <summary>
    /// Restarts the wipe clock for the uncovering half; DibujarBarrido clears barridoDesde when
    /// that half ends.
    /// </summary>
    void Descubrir() { cubriendo = false; barridoDesde = reloj; }

    // Una ráfaga de monedas que sale de donde estaba el auto vendido.
    void Monedas(Vector3 mundo)
    {
        // Twelve coins start at the car's screen point. Each has a sideways speed up to ±260 and
        // an upward speed of 330 to 610 px/s (negative y is up in GUI space), scaled to screen
        // height, with births spread over 0.08 s.
        var desde = AGui(mundo);
        for (int i = 0; i < 12; i++)
            monedas.Add(new Moneda
            {
                desde = desde,
                velocidad = new Vector2(
                    ((float)(azarAdornos.NextDouble() * 2 - 1)) * 260f,
                    -(float)(330.0 + azarAdornos.NextDouble() * 280.0)) * (Screen.height / 1080f),
                nacio = reloj + (float)azarAdornos.NextDouble() * 0.08f,
                giro = azarAdornos.Next(4),
            });
    }

    /// <summary>
    /// Draws one frame with the overlays off, the fake cursor hidden and time frozen; that frame's
    /// LateUpdate saves the screenshot. timeScale is then set to 1, not back to any earlier value.
    /// </summary>
    IEnumerator Captura(string nombre)
    {
        limpio = true;
        capturaPendiente = nombre;
        Time.timeScale = 0f;
        yield return null;          // Un cuadro con la pantalla limpia y el tiempo parado
        Time.timeScale = 1f;
        limpio = false;
    }

    // ------------------------------------------------------------------ dibujo

    void OnGUI()
    {
        // Delante de todo y sin la matriz de escala de la interfaz.
        GUI.depth = -100;
        GUI.matrix = Matrix4x4.identity;

        // Only Repaint events draw; layout and input events would otherwise rebuild the whole
        // canvas several times per frame.
        if (limpio || Event.current.type != EventType.Repaint) return;

        // The canvas is rebuilt when it no longer suits the screen size, releasing the old one
        // first.
        if (P == null || !P.SirvePara(Screen.width, Screen.height))
        {
            P?.Liberar();
            P = new PantallaPixel(Screen.width, Screen.height);
        }
        // Layers are drawn back to front: level stamp, caption, end card, coins, ripples and
        // cursor, then the wipe and the opening cover, which hide everything beneath them.
        P.Limpiar();
        DibujarEstampaNivel();
        DibujarLeyenda();
        DibujarCartelFinal();
        DibujarMonedas();
        DibujarOndas();
        DibujarCursor();
        DibujarBarrido();
        DibujarApertura();
        P.Dibujar();
    }

    /// <summary>
    /// Claro lightens toward white but keeps the original alpha; Oscuro scales RGB and ConAlfa
    /// replaces only alpha.
    /// </summary>
    static Color Claro(Color c, float f)
    {
        var d = Color.Lerp(c, Color.white, f); d.a = c.a; return d;
    }
    static Color Oscuro(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a);
    static Color ConAlfa(Color c, float a) => new Color(c.r, c.g, c.b, a);

    /// <summary>
    /// The opening cover shrinks over the first 0.6 s of recording: 0.3 s in, coverage is 0.5
    /// before Escalon with 8 steps, and only pixels passing Trama at that coverage are painted
    /// dark.
    /// </summary>
    void DibujarApertura()
    {
        float apertura = 1f - (reloj - grabacionDesde) / 0.6f;
        if (!grabando || apertura <= 0f) return;
        apertura = PantallaPixel.Escalon(apertura, 8);
        for (int y = 0; y < P.alto; y++)
            for (int x = 0; x < P.ancho; x++)
                if (PantallaPixel.Trama(x, y, apertura))
                    P.Punto(x, y, Noche);
    }

    // Las losetas de 24 píxeles crecen (o se encogen) en rombos, escalonadas en diagonal,
    // con un borde de oro.
    void DibujarBarrido()
    {
        if (barridoDesde < 0f) return;

        // Progress of the current half over 0.4 s; the fully covered state stays on screen while
        // cubriendo is true, because only the uncovering half clears the wipe.
        float t = Mathf.Clamp01((reloj - barridoDesde) / DuracionBarrido);
        if (!cubriendo && t >= 1f) { barridoDesde = -1f; return; }

        // Grid of 24-pixel tiles, one extra in each direction for partial edge tiles; tramo is the
        // largest diagonal index and spreads the tile start times.
        int w = P.ancho / 24 + 1, h = P.alto / 24 + 1;
        float tramo = w + h * 0.5f;

        for (int y = 0; y < P.alto; y++)
        {
            int fila = y / 24;
            float alto = fila * 24 + 11.5f;      // centro vertical de la loseta
            for (int x = 0; x < P.ancho; x++)
            {
                int col = x / 24;
                // Each tile's delay grows with its column plus half its row, so the wave runs
                // diagonally from the top left. Every tile reaches p = 1 by t = 1, since 1.8 − 0.8
                // is 1; a tile with progress 0.5 starts at t ≈ 0.22 and fills at t ≈ 0.78.
                float progreso = (col + fila * 0.5f) / tramo;
                float p = Mathf.Clamp01(t * 1.8f - progreso * 0.8f);
                // At p = 1 the diamond's Manhattan radius is 26, beyond the 23 from a tile's
                // centre to its corner pixel, so full tiles leave no gaps.
                float radio = p * 26f;
                float d = Mathf.Abs(x - (col * 24 + 11.5f)) + Mathf.Abs(y - alto);
                // Covering fills the inside of the diamond with night and puts a 2-pixel gold rim
                // on its edge. Uncovering inverts this: night stays outside the growing diamond,
                // with the rim just beyond it, so the game shows through from the tile centres.
                if (cubriendo)
                {
                    if (d <= radio - 2f || p >= 1f) P.Punto(x, y, Noche);
                    else if (d <= radio) P.Punto(x, y, d > radio - 1f ? OroLuz : Oro);
                }
                else if (p <= 0f || d > radio + 2f)
                    P.Punto(x, y, Noche);
                else if (d > radio)
                    P.Punto(x, y, d > radio + 1f ? Oro : OroLuz);
            }
        }
    }

    void DibujarLeyenda()
    {
        // Hidden during the end card and once the caption's time has run out.
        if (string.IsNullOrEmpty(leyenda) || cartelFinal) return;
        float e = reloj - leyendaDesde;
        float resto = leyendaHasta - reloj;
        if (resto <= 0f) return;

        const int escala = 2;
        var tipo = Imagen.Texto(leyenda, escala);
        // Half the gap between the image width and the font's measured width; it offsets the
        // typing cut and the caret inside the image.
        int centradoX = (tipo.ancho - FuentePixel.Ancho(leyenda, escala)) / 2;
        int anchoCompleto = tipo.ancho + 30, altoCompleto = tipo.alto + 14;

        // La placa se abre a lo ancho al entrar y se cierra a lo alto al salir.
        float avance = PantallaPixel.Escalon(e / 0.16f, 4);
        float salida = PantallaPixel.Escalon(resto / 0.16f, 4);
        int ancho = Mathf.RoundToInt(anchoCompleto * avance);
        int alto = Mathf.Max(3, Mathf.RoundToInt(altoCompleto * salida));
        if (ancho < 8) return;
        int x0 = P.ancho / 2, cy0 = Mathf.RoundToInt(P.alto * 0.845f);
        int xPlaca = x0 - ancho / 2, yPlaca = cy0 - alto / 2;

        // Ribbon ends grow out to 24 px from 0.12 s over 0.15 s and vanish as soon as the exit
        // starts.
        float levantado = PantallaPixel.Escalon((e - 0.12f) / 0.15f, 3);
        if (levantado > 0f && salida >= 1f)
            DibujarCinta(xPlaca, yPlaca, ancho, alto, Mathf.RoundToInt(24f * levantado));
        DibujarPlaca(xPlaca, yPlaca, ancho, alto);

        // Text shows only while the plate is fully open.
        if (avance < 1f || salida < 1f) return;
        // El texto se escribe letra por letra, con un cursor de bloque detrás.
        int letras = Mathf.Clamp(Mathf.FloorToInt((e - 0.16f) * 40f), 0, leyenda.Length);
        int corte = letras >= leyenda.Length ? int.MaxValue : centradoX + FuentePixel.Ancho(leyenda.Substring(0, letras), escala) + 1;
        int xTexto = x0 - tipo.ancho / 2, yTexto = cy0 - tipo.alto / 2 + 1;
        P.Pegar(tipo, xTexto, yTexto, 1, corte);

        bool escribiendo = letras < leyenda.Length;
        // The caret blinks three times per second; after typing ends it blinks only until 1.6 s
        // from the caption start.
        bool parpadeo = Mathf.FloorToInt((reloj - leyendaDesde) * 6f) % 2 == 0;
        if (escribiendo || (parpadeo && e < 1.6f))
            P.Rect(escribiendo ? xTexto + corte + 2 : xTexto + tipo.ancho - centradoX + 3, yTexto + centradoX + 4, 4, 14, Oro);
    }

    // Las puntas de cinta roja que salen a los costados de la placa.
    void DibujarCinta(int x0, int y0, int w, int h, int largo)
    {
        var rojo = new Color(0.74f, 0.15f, 0.17f);
        var rojoCla = new Color(0.93f, 0.33f, 0.28f);
        var rojoOsc = new Color(0.4f, 0.07f, 0.11f);
        // The ribbon is 10 px shorter than the plate and starts 8 px below its top; its notch is
        // up to 7 px deep, or half the length if shorter.
        int hCinta = h - 10, yCinta = y0 + 8, muesca = Mathf.Min(7, largo / 2);
        for (int lado = 0; lado < 2; lado++)
            for (int dx = -4; dx < largo; dx++)
            {
                // Side 0 extends left of the plate and side 1 right; dx starts at -4, so 4 columns
                // fall under the plate, which is drawn afterwards and paints over them.
                int xo = lado == 0 ? x0 - 1 - dx : x0 + w + dx, lon = largo - 1 - dx;
                for (int y = 0; y < hCinta; y++)
                {
                    float mitad = Mathf.Abs(y - (hCinta - 1) / 2f) / ((hCinta - 1) / 2f);
                    // Rows near the middle need a larger lon, which cuts the outer end into a
                    // swallowtail.
                    if (lon < muesca * (1f - mitad)) continue;
                    bool borde = lon < muesca * (1f - mitad) + 1f || y == 0 || y == hCinta - 1 || lon == 0;
                    var c = borde ? Contorno : y == 1 ? rojoCla : y >= hCinta - 3 ? rojoOsc : rojo;
                    if (!borde && dx < 4) c = rojoOsc;
                    P.Punto(xo, yCinta + y, c);
                }
            }
    }

    // La placa de la leyenda: marco de oro y fondo de noche tramado.
    void DibujarPlaca(int x0, int y0, int w, int h)
    {
        for (int y = 0; y < h; y++)
        {
            float altura = y / (float)Mathf.Max(1, h - 1);
            for (int x = 0; x < w; x++)
            {
                // lado is the distance to the nearest edge, giving rings from the outside in:
                // outline, bevelled gold, gold, outline, then the dithered night fill, whose
                // density follows the row height.
                int lado = Mathf.Min(Mathf.Min(x, w - 1 - x), Mathf.Min(y, h - 1 - y));
                if ((x == 0 || x == w - 1) && (y == 0 || y == h - 1)) continue;   // esquinas redondeadas
                Color c;
                if (lado == 0) c = Contorno;
                else if (lado == 1) c = (y == 1 || x == 1) && x != w - 2 && y != h - 2 ? OroLuz
                    : (y == h - 2 || x == w - 2 ? OroSombra : Oro);
                else if (lado == 2) c = Oro;
                else if (lado == 3) c = Contorno;
                else
                {
                    c = PantallaPixel.Trama(x0 + x, y0 + y, altura) ? Noche : NocheClara;
                    if (y == 4) c = Claro(NocheClara, 0.12f);
                }
                P.Punto(x0 + x, y0 + y, c);
            }
        }
        // White rivets at the four inner corners.
        foreach (var (px, py) in new[] { (2, 2), (w - 3, 2), (2, h - 3), (w - 3, h - 3) })
            P.Punto(x0 + px, y0 + py, Color.white);
    }

    void DibujarCursor()
    {
        if (!cursorVisible || cartelFinal) return;
        // The cursor is stored in screen pixels and the canvas has its own pixel size, hence the
        // division by P.tam.
        DibujarFlecha(cursor / P.tam, apretado > 0.35f);
    }

    // La flecha del cursor con su sombra; hundida se corre un píxel y la sombra se acerca.
    void DibujarFlecha(Vector2 punta, bool hundida)
    {
        // Pressed, the arrow shifts 1 px down-right and its shadow offset drops from 2 to 1, so
        // the shadow looks closer.
        int x0 = Mathf.RoundToInt(punta.x) + (hundida ? 1 : 0);
        int y0 = Mathf.RoundToInt(punta.y) + (hundida ? 1 : 0);
        int desfase = hundida ? 1 : 2;
        var sombra = new Color(0, 0, 0.04f, 0.4f);
        for (int f = 0; f < FormaCursor.Length; f++)
            for (int col = 0; col < FormaCursor[f].Length; col++)
                if (FormaCursor[f][col] != '.') P.Punto(x0 + col + desfase, y0 + f + desfase, sombra);

        for (int f = 0; f < FormaCursor.Length; f++)
        {
            var fila = FormaCursor[f];
            for (int col = 0; col < fila.Length; col++)
            {
                char c = fila[col];
                if (c == '.') continue;
                Color color;
                // Fill pixels with an outline to their right or below are tinted grey-blue,
                // shading the arrow's lower right.
                if (c == 'X') color = Contorno;
                else if ((col + 1 < fila.Length && fila[col + 1] == 'X') ||
                         (f + 1 < FormaCursor.Length && col < FormaCursor[f + 1].Length && FormaCursor[f + 1][col] == 'X'))
                    color = new Color(0.7f, 0.74f, 0.84f);
                else color = Color.white;
                P.Punto(x0 + col, y0 + f, color);
            }
        }
    }

    // La onda de cada clic: un anillo que se abre en pasos, con destellos en diagonal.
    void DibujarOndas()
    {
        int[] paso = { 2, 4, 6, 8, 9, 10 };
        // Iterates backwards so RemoveAt skips nothing. Each ripple steps every 0.06 s through
        // radii 2 to 10 and is dropped after six steps, 0.36 s; a ripple 0.15 s old is at step 2,
        // radius 6.
        for (int i = ondas.Count - 1; i >= 0; i--)
        {
            int pasos = Mathf.FloorToInt((reloj - ondas[i].nacio) / 0.06f);
            if (pasos >= paso.Length) { ondas.RemoveAt(i); continue; }
            var donde = ondas[i].punta / P.tam;
            int x = Mathf.RoundToInt(donde.x), y = Mathf.RoundToInt(donde.y);
            var a = paso[pasos];
            // Rings thin and darken as they grow. For steps 1 to 4, four diagonal sparkles sit
            // just outside the ring, the last step faint; r·7/10 approximates the 45° offset, cos
            // 45° ≈ 0.707.
            float ancho = pasos < 3 ? 1.3f : 0.8f;
            var c = pasos < 2 ? OroLuz : pasos < 4 ? Oro : OroSombra;
            for (int dy = -a - 2; dy <= a + 2; dy++)
                for (int dx = -a - 2; dx <= a + 2; dx++)
                {
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    if (Mathf.Abs(d - a) <= ancho * 0.5f + 0.25f) P.Punto(x + dx, y + dy, c);
                }
            if (pasos >= 1 && pasos <= 4)
            {
                int r = a + 3, intens = pasos == 4 ? 0 : 1;
                P.Destello(x + r * 7 / 10, y - r * 7 / 10, intens, OroLuz);
                P.Destello(x - r * 7 / 10, y - r * 7 / 10, intens, OroLuz);
                P.Destello(x + r * 7 / 10, y + r * 7 / 10, intens, OroLuz);
                P.Destello(x - r * 7 / 10, y + r * 7 / 10, intens, OroLuz);
            }
        }
    }

    // Las monedas saltan, caen con gravedad y giran (se ven de canto en algunos cuadros).
    void DibujarMonedas()
    {
        // Gravity is scaled to screen height; each coin follows p = p0 + v·t + ½·g·t², converted
        // to canvas pixels.
        float bajada = 1500f * (Screen.height / 1080f);   // gravedad
        int[] perfil = { 9, 7, 3, 1, 3, 7 };               // ancho visible de la moneda al girar
        for (int i = monedas.Count - 1; i >= 0; i--)
        {
            var m = monedas[i];
            float edad = reloj - m.nacio;
            // Coins live 1.1 s; ones whose staggered birth has not come yet are kept but not
            // drawn.
            if (edad > 1.1f) { monedas.RemoveAt(i); continue; }
            if (edad < 0f) continue;
            var pos = (m.desde + m.velocidad * edad + new Vector2(0, 0.5f * bajada * edad * edad)) / P.tam;
            int cx = Mathf.RoundToInt(pos.x), cy = Mathf.RoundToInt(pos.y);
            // The width profile cycles every six sixteenths of a second, offset per coin by giro,
            // so coins spin out of step.
            int ancho = perfil[(Mathf.FloorToInt(edad * 16f) + m.giro) % perfil.Length];
            float desvanece = Mathf.Clamp01((1.1f - edad) / 0.3f);   // se desvanece al final
            // Ellipse of half width ancho/2 + 0.3 and half height 4.8; a pixel is rim when any of
            // its four neighbours falls outside.
            for (int yy = -5; yy <= 5; yy++)
                for (int dx = -5; dx <= 5; dx++)
                    if (dx * dx / ((ancho / 2f + 0.3f) * (ancho / 2f + 0.3f)) + yy * yy / (4.8f * 4.8f) <= 1.05f)
                    {
                        if (desvanece < 1f && !PantallaPixel.Trama(cx + dx, cy + yy, desvanece)) continue;
                        bool borde = (dx + 1) * (dx + 1) / ((ancho / 2f + 0.3f) * (ancho / 2f + 0.3f)) + yy * yy / (4.8f * 4.8f) > 1.05f
                            || (dx - 1) * (dx - 1) / ((ancho / 2f + 0.3f) * (ancho / 2f + 0.3f)) + yy * yy / (4.8f * 4.8f) > 1.05f
                            || dx * dx / ((ancho / 2f + 0.3f) * (ancho / 2f + 0.3f)) + (yy + 1) * (yy + 1) / (4.8f * 4.8f) > 1.05f
                            || dx * dx / ((ancho / 2f + 0.3f) * (ancho / 2f + 0.3f)) + (yy - 1) * (yy - 1) / (4.8f * 4.8f) > 1.05f;
                        Color c = borde ? OroSombra : ((dx < -1 && yy < 2) || (yy < -2 && dx < 1) ? OroLuz : Oro);
                        // Coins seen wide get a small dark mark in the middle.
                        if (!borde && ancho >= 7 && Mathf.Abs(dx) <= 1 && Mathf.Abs(yy) <= 2 && (dx == 0 || Mathf.Abs(yy) == 2)) c = OroSombra;
                        if (ancho <= 3) c = borde ? OroSombra : OroLuz;   // de canto: fina y clara
                        P.Punto(cx + dx, cy + yy, c);
                    }
            // Some face-on coins get a white glint, chosen by coin index plus the current spin
            // step.
            if (ancho == 9 && (i + Mathf.FloorToInt(edad * 16f)) % 3 == 0) P.Punto(cx - 2, cy - 3, Color.white);
        }
    }

    // La estampa de nivel nuevo: un sol de rayos que gira, el título y el nombre del nivel.
    void DibujarEstampaNivel()
    {
        // The stamp lasts 2.2 s after the level-up, fades over its last 0.3 s and is hidden by the
        // end card.
        float e = reloj - nivelDesde;
        if (e < 0f || e > 2.2f || cartelFinal) return;
        float apertura = Mathf.Clamp01((2.2f - e) / 0.3f);
        int cx = P.ancho / 2, y0 = 112;
        // The sun reaches radius 110 within 0.2 s and is stretched 1.6 times horizontally; it
        // turns in 0.06 rad steps, eight per second.
        float radio = 110f * PantallaPixel.Escalon(e / 0.2f, 4);
        float giro = Mathf.Floor(e * 8f) * 0.06f;
        for (int y = Mathf.FloorToInt(y0 - radio); y <= y0 + radio; y++)
            for (int x = Mathf.FloorToInt(cx - radio * 1.6f); x <= cx + radio * 1.6f; x++)
            {
                float dx = (x - cx) / 1.6f, dy = y - y0;
                float d = Mathf.Sqrt(dx * dx + dy * dy) / Mathf.Max(1f, radio);
                if (d > 1f) continue;
                // The circle is split into 14 sectors and odd ones are skipped, leaving 7 rays;
                // adding 2π keeps the angle positive before flooring.
                float ang = (Mathf.Atan2(dy, dx) + giro + Mathf.PI * 2f) / (Mathf.PI * 2f / 14f);
                if (Mathf.FloorToInt(ang) % 2 == 1) continue;
                if (PantallaPixel.Trama(x, y, (1f - d) * 0.8f * apertura))
                    P.Punto(x, y, d < 0.4f ? OroLuz : Oro);
            }
        var tipo = Imagen.Texto("¡NIVEL NUEVO!", e < 0.067f ? 6 : e < 0.134f ? 5 : 4, true);   // se achica al aparecer
        // Shakes 2 px left and right on alternate frames during the first 0.25 s.
        int xp = (e < 0.25f) ? (cuadro % 2 == 0 ? 2 : -2) : 0;
        // The shine value rises 380 per second from -20 between 0.4 and 1.4 s; outside that window
        // it is NaN.
        float brillo = e > 0.4f && e < 1.4f ? (e - 0.4f) * 380f - 20f : float.NaN;
        P.Pegar(tipo, cx - tipo.ancho / 2 + xp, y0 - tipo.alto / 2 - 8, 1, int.MaxValue, apertura, brillo);
        if (e > 0.25f)
        {
            var subtitulo = Imagen.Texto("AHORA SOS: " + nivelNombre, 2);
            P.Pegar(subtitulo, cx - subtitulo.ancho / 2, y0 + tipo.alto / 2 - 6, 1, int.MaxValue, apertura);
        }
    }

    // El cartel final: noche con estrellas, el auto sobre la plataforma, los títulos y el botón.
    void DibujarCartelFinal()
    {
        if (!cartelFinal) return;
        float e = reloj - cartelDesde;
        int cx = P.ancho / 2;

        // (1) La noche aparece tramada.
        float tapa = PantallaPixel.Escalon(e / 0.45f, 9);
        for (int y = 0; y < P.alto; y++)
            for (int x = 0; x < P.ancho; x++)
                if (PantallaPixel.Trama(x, y, tapa))
                    P.Punto(x, y, ColorFondoFinal(x, y, cx));

        // (2) Estrellas, el foco, la plataforma y el auto que llega; la pantalla tiembla al frenar.
        DibujarEstrellas(e, tapa);
        int piso = 226;
        float cae = e - 0.5f;
        // For 0.22 s after the car arrives, the canvas is offset by a damping pattern, one entry
        // per 1/30 s, clamped to the last, zero entry; 0.1 s after arrival uses entry 3, offset
        // (-2, 1).
        if (cae >= 0f && cae < 0.22f)
        {
            int[] comba = { 3, -3, 2, -2, 1, -1, 0 }, faseCorr = { -2, 2, -1, 1, -1, 1, 0 };
            int k = Mathf.Min(comba.Length - 1, Mathf.FloorToInt(cae * 30f));
            P.corrX = comba[k]; P.corrY = faseCorr[k];
        }
        if (cae >= 0f) DibujarFoco(cx, piso, PantallaPixel.Escalon(cae / 0.12f, 3));
        DibujarPlataforma(cx, piso, cae >= 0f);
        DibujarAutoFinal(e, cx, piso);
        DibujarTitulos(e, cx);
        P.corrX = P.corrY = 0;                             // el botón no tiembla

        // (3) El botón de la demo.
        DibujarBotonFinal(e, cx);

        // (4) Fundido a negro.
        float negro = (e - 4.95f) / 0.5f;
        if (negro > 0f)
        {
            negro = PantallaPixel.Escalon(negro, 8);
            for (int y = 0; y < P.alto; y++)
                for (int x = 0; x < P.ancho; x++)
                    if (PantallaPixel.Trama(x, y, negro))
                        P.Punto(x, y, Color.black);
        }
    }

    // El color del fondo: más claro hacia abajo y alrededor del foco, escalonado con la trama.
    Color ColorFondoFinal(int x, int y, int cx)
    {
        // Palette index: 0.12 base, up to 0.22 more at the bottom and up to 0.62 at the spotlight
        // centre at (cx, 165), which has radii 330 and 175; the sum is scaled by 4 and shifted by
        // Umbral before flooring. A top corner far from the light gives 0.48 plus the threshold.
        float altura = y / (float)P.alto;
        float dx = (x - cx) / 330f, dy = (y - 165) / 175f;
        float foco = Mathf.Clamp01(1f - (dx * dx + dy * dy));
        int paso = Mathf.Clamp(Mathf.FloorToInt((0.12f + altura * 0.22f + foco * foco * 0.62f) * (PaletaNoche.Length - 1)
            + PantallaPixel.Umbral(x, y)), 0, PaletaNoche.Length - 1);
        return PaletaNoche[paso];
    }

    struct Estrella { public int x, y; public float fase, velocidad; public bool grande; }

    struct Moneda { public Vector2 desde, velocidad; public float nacio; public int giro; }

    // Estrellas que titilan cada una a su ritmo.
    void DibujarEstrellas(float e, float tapa)
    {
        // Built only once, so the stars use the canvas size of the first end card frame; the fixed
        // seed and the rejection loop yield 70 stars outside the spotlight.
        if (estrellas == null)
        {
            // Semilla fija: cada cuadro pinta las mismas.
            var lista = new List<Estrella>();
            var azar = new System.Random(3);
            while (lista.Count < 70)
            {
                int x = azar.Next(P.ancho), y = azar.Next(P.alto);
                float dx = (x - P.ancho / 2) / 330f, dy = (y - 165) / 175f;
                if (dx * dx + dy * dy < 0.55f) continue;   // ninguna dentro del foco
                lista.Add(new Estrella { x = x, y = y, fase = (float)azar.NextDouble() * 6.28f, velocidad = 2f + (float)azar.NextDouble() * 4f,
                    grande = azar.Next(6) == 0 });
            }
            estrellas = lista.ToArray();
        }
        foreach (var s in estrellas)
        {
            if (!PantallaPixel.Trama(s.x, s.y, tapa)) continue;
            // Brightness in four levels from a sine with each star's own speed and phase; level 0
            // is off.
            int fase = Mathf.FloorToInt((0.5f + 0.5f * Mathf.Sin(e * s.velocidad + s.fase)) * 3f);
            if (fase == 0) continue;   // apagada ahora
            var color = fase == 1 ? new Color(0.45f, 0.42f, 0.65f)
                : fase == 2 ? new Color(0.8f, 0.78f, 0.95f) : Color.white;
            // Large stars at full brightness become a sparkle instead of a single point.
            if (s.grande && fase == 3) P.Destello(s.x, s.y, 2, new Color(0.6f, 0.55f, 0.9f));
            else P.Punto(s.x, s.y, color);
        }
    }

    // El cono de luz que baja sobre la plataforma.
    void DibujarFoco(int cx, int piso, float intensidad)
    {
        var luz = new Color(1f, 0.93f, 0.68f, 0.22f);
        // The cone widens linearly from a half width of 16 at the top to 112 at the platform,
        // fades quadratically toward its sides and grows denser lower down; it runs 4 rows past
        // the platform centre.
        for (int fila = 0; fila < piso + 4; fila++)
        {
            float altura = fila / (float)piso;
            float ancho = Mathf.Lerp(16f, 112f, altura);
            for (int x = Mathf.FloorToInt(cx - ancho); x <= cx + ancho; x++)
            {
                float dist = Mathf.Abs(x - cx) / ancho;
                float f = (1f - dist * dist) * (0.45f + 0.35f * altura) * intensidad;
                if (PantallaPixel.Trama(x, fila, f)) P.Punto(x, fila, luz);
            }
        }
    }

    // La plataforma: una elipse achatada con canto de oro y la tapa iluminada por el foco.
    void DibujarPlataforma(int cx, int cy, bool iluminada)
    {
        Color sombra = new Color(0.13f, 0.1f, 0.19f), luz = new Color(0.26f, 0.21f, 0.32f);
        // For each column of the 225-pixel-wide ellipse, the half height is 22·sqrt(1 − e²); at dx
        // = 56 (e = 0.5) that is about 19.
        for (int dx = -112; dx <= 112; dx++)
        {
            float e = dx / 112f;
            int radio = Mathf.RoundToInt(22f * Mathf.Sqrt(Mathf.Max(0f, 1f - e * e)));
            int arriba = cy - radio, abajo = cy + radio;
            for (int y = abajo; y <= abajo + 8; y++)               // el canto
            {
                int prof = y - abajo;
                var c = prof == 0 ? OroLuz : prof < 3 ? Oro : prof < 7 ? OroSombra : Contorno;
                // Every 14th column of the rim is darkened like a groove.
                if (prof > 0 && prof < 7 && (dx + 112) % 14 == 0) c = Oscuro(OroSombra, 0.7f);
                if (Mathf.Abs(dx) == 112) c = Contorno;
                P.Punto(cx + dx, y, c);
            }
            for (int y = arriba; y <= abajo; y++)                  // la tapa
            {
                float borde = (y - cy) / 22f;
                float t = Mathf.Sqrt(e * e + borde * borde);
                var colorPunto = sombra;
                // With the spotlight on, the top is lit by dither inside t < 0.62, with a gold
                // ring between 0.8 and 0.88.
                if (iluminada && t < 0.62f && PantallaPixel.Trama(cx + dx, y, (0.62f - t) * 2.2f)) colorPunto = luz;
                if (t > 0.8f && t < 0.88f) colorPunto = Oro;
                if (y == arriba || Mathf.Abs(dx) == 112) colorPunto = Contorno;
                P.Punto(cx + dx, y, colorPunto);
            }
        }
    }

    // El auto entra desde la izquierda, se pasa un poco y se acomoda, con humo y flashes.
    void DibujarAutoFinal(float e, int cx, int piso)
    {
        if (e < 0.05f) return;
        var auto = Imagen.DeSprite(Sprites.Auto(Carroceria.Deportivo, Catalogo.ColoresAuto[0]), "auto_final");
        var sombra = Imagen.DeSprite(Sprites.SombraAuto(Carroceria.Deportivo), "sombra_final");
        // The sprite is pasted at double size, so the layout uses twice its width and height.
        int w = auto.ancho * 2, h = auto.alto * 2;
        float xfinal = cx - w / 2f;
        float yfinal = piso - h / 2f - 6;
        float xentrada = -w - 30f;                          // fuera del borde izquierdo

        float llega = Mathf.Clamp01((e - 0.05f) / 0.45f);
        // Cubic ease-out from beyond the left edge to 12 px past the final spot between 0.05 and
        // 0.5 s, then back 12 px over 0.18 s in 3 steps.
        float x = Mathf.Lerp(xentrada, xfinal + 12f, 1f - Mathf.Pow(1f - llega, 3f));
        if (e >= LlegaAuto)
        {
            float enderezar = Mathf.Clamp01((e - LlegaAuto) / 0.18f);
            x = Mathf.Lerp(xfinal + 12f, xfinal, PantallaPixel.Escalon(enderezar, 3));
        }
        int x0 = Mathf.RoundToInt(x), y0 = Mathf.RoundToInt(yfinal);

        if (llega < 1f)                                     // las estelas de velocidad
        {
            // Seven speed streaks that shrink with the square of the remaining travel; length and
            // depth vary per row by small modular patterns.
            float largoEstelas = 3f * Mathf.Pow(1f - llega, 2f);
            for (int i = 0; i < 7; i++)
            {
                int yy = y0 + 16 + i * (h - 32) / 6;
                int largo = Mathf.RoundToInt((30 + i * 37 % 50) * largoEstelas);
                int prof = i * 13 % 9;
                for (int q = 0; q < largo; q++)
                    P.Punto(x0 + 8 - prof - q, yy, q < largo / 3 ? Color.white : ConAlfa(OroLuz, 0.75f));
            }
        }

        // Brake smoke: for 0.7 s, three puffs drift left and up while growing and thinning.
        float giro = e - LlegaAuto;                         // el humo del frenazo
        if (giro >= 0f && giro < 0.7f)
        {
            float vuelo = 1f - giro / 0.7f;
            for (int i = 0; i < 3; i++)
            {
                float r = 3f + PantallaPixel.Escalon(giro / 0.5f, 4) * (8f + i * 2f);
                int sx = x0 + 26 - Mathf.RoundToInt(giro * (50f + i * 22f));
                int sy = y0 + h / 2 + (i - 1) * 16 - Mathf.RoundToInt(giro * 10f);
                for (int dy = -16; dy <= 16; dy++) for (int dx = -16; dx <= 16; dx++)
                        if (dx * dx + dy * dy <= r * r && PantallaPixel.Trama(sx + dx, sy + dy, vuelo * 0.85f))
                            P.Punto(sx + dx, sy + dy, dy < 0 && dx < 0 ? new Color(0.92f, 0.92f, 0.96f) : new Color(0.68f, 0.68f, 0.76f));
            }
        }

        // The shadow goes down first, offset 4 and 6 px, so the car sits over it.
        P.Pegar(sombra, x0 + 4, y0 + 6, 2);
        P.Pegar(auto, x0, y0, 2);

        // Sparkles at 1.3, 2.9 and 4.4 s, each lasting 0.3 s with intensities 2, 4 and then 1.
        foreach (float t in new[] { 1.3f, 2.9f, 4.4f })     // los destellos sobre la carrocería
        {
            float f = e - t;
            if (f < 0f || f > 0.3f) continue;
            int intensidad = f < 0.1f ? 2 : f < 0.2f ? 4 : 1;
            P.Destello(x0 + w / 2 + 18, y0 + h / 2 - 12, intensidad, OroLuz);
        }
    }

    void DibujarTitulos(float e, int cx)
    {
        // El título grande aparece al llegar el auto y un brillo lo recorre cada tanto.
        if (e >= 0.5f)
        {
            float desde = e - 0.5f;
            // The title shrinks from size 7 to 5 within 0.134 s; shine sweeps start at 1.2, 2.8
            // and 4.3 s, each lasting 1.1 s at 640 per second.
            int tamano = desde < 0.067f ? 7 : desde < 0.134f ? 6 : 5;
            var titulo = Imagen.Texto("AGENCIA DE VEHÍCULOS", tamano, true);
            float brillo = float.NaN;
            foreach (float r in new[] { 1.2f, 2.8f, 4.3f })
                if (e >= r && e < r + 1.1f) brillo = (e - r) * 640f - 40f;
            P.Pegar(titulo, cx - titulo.ancho / 2, 94 - titulo.alto / 2, 1, int.MaxValue, 1f, brillo);
        }

        // Las letras del antetítulo caen de a una y pican al tocar su lugar.
        const int escala = 3;
        var palabra = "CREA TU PROPIA";
        var parte = Imagen.Texto(palabra, escala);
        int x = cx - parte.ancho / 2;
        for (int i = 0; i < palabra.Length; i++)
        {
            var letra = palabra[i];
            if (letra == ' ') continue;
            // Letters land 0.04 s apart from 0.78 s. Each drops from 46 px above on a quadratic
            // over 0.12 s, then sits 3 px high for 0.06 s; 0.06 s into its fall the offset is -12.
            float llegada = e - (0.78f + i * 0.04f);
            if (llegada < 0f) continue;
            int salto = llegada < 0.12f ? -Mathf.RoundToInt(46f * Mathf.Pow(1f - llegada / 0.12f, 2f))
                : llegada < 0.18f ? -3 : 0;
            var letrita = letra.ToString();
            // Each letter's x is the width of the text up to and including it, minus its own
            // width, so letters line up as in the whole word, skipped spaces included.
            int centradoX = FuentePixel.Ancho(palabra.Substring(0, i + 1), escala) - FuentePixel.Ancho(letrita, escala);
            P.Pegar(Imagen.Texto(letrita, escala), x + centradoX, 24 + salto,
                    1, int.MaxValue, Mathf.Clamp01(llegada / 0.06f));
        }
    }

    // Dónde está la punta de la flecha en cada momento del cartel: entra desde abajo a
    // la derecha hasta el botón, con la misma curva suavizada que MoverCursor.
    Vector2 PuntaCursorFinal(float e)
    {
        // The target is 6 px inside the button text's right end at y 302; the move runs from 2.3
        // to 3.05 s, ahead of the 3.2 s click, with a 14 px arc.
        var boton = Imagen.Texto("¡JUGÁ LA DEMO GRATIS!", 2);
        var destino = new Vector2(P.ancho / 2 + boton.ancho / 2 - 6, 302f);
        var desde = new Vector2(P.ancho + 12, P.alto + 30);
        float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((e - 2.3f) / 0.75f));
        var normal = new Vector2(-(destino - desde).y, (destino - desde).x).normalized;
        return Vector2.Lerp(desde, destino, t) + normal * Mathf.Sin(t * Mathf.PI) * 14f;
    }

    void DibujarBotonFinal(float e, int cx)
    {
        float nacio = e - ApareceBoton;
        if (nacio < 0f) return;

        var texto = Imagen.Texto("¡JUGÁ LA DEMO GRATIS!", 2);
        int ancho = texto.ancho + 34, alto = texto.alto + 14;
        float apertura = PantallaPixel.Escalon(nacio / 0.15f, 3);
        // The button opens vertically over 0.15 s from a 4 px strip; its text waits until it is
        // fully open.
        int alturaBoton = Mathf.Max(4, Mathf.RoundToInt(alto * apertura));
        int y = AltoBotonFinal - alturaBoton / 2;
        // Pressed for 0.22 s from the scripted click.
        bool apretado = e >= ClickFinal && e < 3.42f;
        // Parpadea hasta que llega la flecha y luego queda resaltado.
        bool encima = !apretado && (e >= 2.75f || Mathf.FloorToInt(nacio * 2.6f) % 2 == 0);
        var verde = new Color(0.2f, 0.62f, 0.3f);
        // The returned press depth lowers the text together with the button face.
        int hundido = DibujarBotonPixel(cx - ancho / 2, y, ancho, alturaBoton, verde, apretado, encima);
        if (apertura >= 1f)
            P.Pegar(texto, cx - texto.ancho / 2, y + (alto - 4 - texto.alto) / 2 + hundido, 1);

        float golpe = e - ClickFinal;                      // la explosión del clic
        if (golpe >= 0f && golpe < 0.6f)
        {
            // Twelve sparkles on an ellipse 1.9 times wider than tall, expanding at 190 per second
            // and thinning out over 0.6 s.
            float salida = 1f - golpe / 0.6f;
            for (int i = 0; i < 12; i++)
            {
                float ang = i * Mathf.PI * 2f / 12f + 0.2f;
                float r = 14f + golpe * 190f;
                int x = cx + Mathf.RoundToInt(Mathf.Cos(ang) * r * 1.9f);
                int yy = AltoBotonFinal + Mathf.RoundToInt(Mathf.Sin(ang) * r * 0.7f);
                if (!PantallaPixel.Trama(x, yy, salida + 0.2f)) continue;
                P.Destello(x, yy, golpe < 0.3f ? 2 : 1, i % 2 == 0 ? OroLuz : new Color(0.55f, 0.95f, 0.6f));
            }
        }

        // The arrow appears at 2.3 s, when its path begins.
        if (e >= 2.3f)
            DibujarFlecha(PuntaCursorFinal(e), apretado);
    }

    // Un botón pixelado con bisel; hundido baja tres píxeles. Devuelve cuánto bajó.
    int DibujarBotonPixel(int x0, int y0, int w, int h, Color color, bool hundido, bool encima)
    {
        var arriba = encima ? Claro(color, 0.16f) : hundido ? Oscuro(color, 0.86f) : color;
        var brillo = Claro(arriba, 0.35f);
        var sombra = Oscuro(color, 0.5f);
        // Pressed, the top three rows stay empty and the face starts lower; the outline's corner
        // pixels are skipped to round the corners.
        int bisel = 4, desfase = hundido ? 3 : 0;
        for (int f = 0; f < h; f++)
            for (int c = 0; c < w; c++)
            {
                if ((c == 0 || c == w - 1) && (f == desfase || f == h - 1)) continue;
                if (f < desfase) continue;
                Color pixel;
                if (c == 0 || c == w - 1 || f == desfase || f == h - 1) pixel = Contorno;
                else if (!hundido && f >= h - 1 - bisel) pixel = sombra;                         // sombra
                else if (hundido && f == desfase + 1) pixel = Oscuro(arriba, 0.7f);              // hueco del golpe
                else if (!hundido && f == 1) pixel = brillo;
                else if (!hundido && c == 1) pixel = Claro(arriba, 0.12f);
                else if (!hundido && c == w - 2) pixel = Oscuro(arriba, 0.85f);
                else pixel = arriba;
                P.Punto(x0 + c, y0 + f, pixel);
            }
        if (!hundido) P.Punto(x0 + 2, y0 + 2, Claro(brillo, 0.4f));
        return desfase;
    }
}
