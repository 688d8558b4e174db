using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cabecera del proyecto: arma el salón y el jugador, lleva el menú, la partida, las
/// ventas, la subasta y el guardado. Con -trailer o -arte arranca en modo grabación.
/// </summary>
public class Juego : MonoBehaviour
{
    public static Juego Instancia { get; private set; }

    /// <summary>El mejor fin de agencia: vender Autos de Leyenda. Casi nadie lo alcanza.</summary>
    public static int NivelFinal => Catalogo.NombreNivel.Length - 1;

    /// <summary>Nivel de la agencia, por todo lo vendido.</summary>
    public int NivelAgencia => Catalogo.NivelPorGanancia(totalVentas);

    /// <summary>Cuántos autos entran a la vez.</summary>
    public int Lugares => Catalogo.LugaresIniciales + Nivel("salon");

    /// <summary>
    /// An upgrade that was never bought counts as level 0.
    /// </summary>
    public int Nivel(string id) => niveles.TryGetValue(id, out int n) ? n : 0;

    /// <summary>Marca el plano para que el arte de la tienda se ordene como se ve.</summary>
    public static void OrdenarPorAltura(Camera camara)
    {
        // Sprites are sorted along the vertical axis, so an object lower on screen is drawn in
        // front of one above it.
        camara.transparencySortMode = TransparencySortMode.CustomAxis;
        camara.transparencySortAxis = Vector3.up;
    }

    /// <summary>Cuántos autos hay en el salón ahora.</summary>
    public int AutosEnSalon
    {
        get
        {
            int n = 0;
            // Only the active slots are counted. The array is sized for the largest possible
            // salon.
            for (int i = 0; i < Lugares; i++)
                if (autosEnLugar[i] != null) n++;
            return n;
        }
    }

    /// <summary>Sueldos de todo el equipo, por semana.</summary>
    public int Sueldos
    {
        get
        {
            int s = 0;
            foreach (Mejora m in Mejoras.Todas)
                s += m.sueldoPorNivel * Nivel(m.id);
            return s;
        }
    }

    /// <summary>Alquiler del local: crece con el tamaño del salón.</summary>
    public int Alquiler => Catalogo.AlquilerBase + Catalogo.AlquilerPorLugarExtra * Nivel("salon");

    /// <summary>Gasto semanal total.</summary>
    public int GastoSemanal => Alquiler + Sueldos;

    private void Awake() { Instancia = this; }

    private void Start()
    {
        camara = Camera.main;
        OrdenarPorAltura(camara);
        RestaurarCamara();

        // The salon is built before the player because the player needs its bounds and start
        // point.
        salon = new GameObject("Salon").AddComponent<Salon>();
        salon.Construir();

        jugador = new GameObject("Jugador").AddComponent<Jugador>();
        jugador.Configurar();
        jugador.limites = salon.Limites;
        jugador.transform.position = salon.InicioJugador;

        gameObject.AddComponent<Interfaz>();

        bool trailer = TieneArgumento("-trailer");
        bool portada = TieneArgumento("-arte");
        esGrabacion = trailer || portada;

        if (!esGrabacion)
        {
            Musica.Crear(gameObject);
            Sonidos.Crear(gameObject);
        }

        // Las grabaciones arrancan aparte y no piden partida.
        if (portada)
        {
            modoGuion = true;
            EmpezarDeCero();
            salon.MostrarLugares(Lugares);
            gameObject.AddComponent<ArteTienda>();
            return;
        }

        AbrirMenu();

        if (trailer)
            gameObject.AddComponent<Trailer>();
    }

    /// <summary>Vuelve el plano al de siempre: quitarle el dramatismo de los títulos.</summary>
    public void RestaurarCamara()
    {
        if (camara == null) return;
        camara.orthographic = true;
        // Size 8.3 shows 16.6 world units of height.
        camara.orthographicSize = 8.3f;
        camara.transform.position = new Vector3(0f, -0.3f, -10f);
        camara.backgroundColor = new Color(0.1f, 0.11f, 0.13f);
    }

    /// <summary>Hay una tienda guardada para retomar.</summary>
    public bool HayPartidaGuardada => !esGrabacion && PlayerPrefs.HasKey(ClaveGuardado);

    /// <summary>Lee el resumen de la tienda guardada, o null si no hay.</summary>
    public Guardado LeerResumenGuardado()
    {
        if (!HayPartidaGuardada) return null;
        try
        {
            // Malformed JSON makes FromJson throw. The summary then reads as no save.
            return JsonUtility.FromJson<Guardado>(PlayerPrefs.GetString(ClaveGuardado));
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// La pantalla de inicio. No tiene nada de la tienda: los clientes y el tiempo
    /// esperan a que alguien elija.
    /// </summary>
    public void AbrirMenu()
    {
        LimpiarMundo();
        enMenu = true;
        // Marking the session as scripted blocks clicks, the week clock, customers and the auction
        // while the menu is shown.
        modoGuion = true; // sin interacción de la tienda mientras se elige
        // Any pause is cleared so the menu showcase runs.
        Time.timeScale = 1f;
        if (GetComponent<Vitrina>() == null)
            gameObject.AddComponent<Vitrina>();
    }

    /// <summary>
    /// Comenzar una tienda nueva o retomar la guardada. Las dos terminan montando
    /// exactamente el mismo mundo, así que no hay camino en el que falte algo.
    /// </summary>
    public void ArrancarPartida(bool nueva)
    {
        var vitrina = GetComponent<Vitrina>();
        // Disabling the component stops its Update this frame. Destroy only takes effect at the
        // end of the frame.
        if (vitrina != null) { vitrina.enabled = false; Destroy(vitrina); }

        // Clearing the world first leaves every slot empty, which Cargar relies on when it places
        // saved cars.
        LimpiarMundo();
        RestaurarCamara();
        Time.timeScale = 1f;
        enMenu = false;
        // Recordings stay scripted even during a match, and ordinary play hands control back to
        // the player.
        modoGuion = esGrabacion;

        if (nueva)
        {
            if (!esGrabacion)
            {
                PlayerPrefs.DeleteKey(ClaveGuardado);
                PlayerPrefs.Save();
            }
            EmpezarDeCero();
        }
        else if (!Cargar())
        {
            EmpezarDeCero();
        }

        // The slots are redrawn after loading because the saved salon level can change how many
        // there are.
        salon.MostrarLugares(Lugares);
        RenovarSubasta();
        jugador.transform.position = salon.InicioJugador;
        jugador.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        esperaCliente = 4f;

        // Al retomar la demo se guarda con la partida ya cerrada.
        if (EsDemo && !esGrabacion && NivelAgencia >= NivelFinDemo)
            demoTerminada = true;

        // This writes the fresh state right away, so a new shop replaces the deleted key at once.
        Guardar();
    }

    /// <summary>Borra la tienda guardada, para el botón de "empezar de nuevo" dentro del juego.</summary>
    public void BorrarPartidaGuardada()
    {
        if (esGrabacion) return;
        PlayerPrefs.DeleteKey(ClaveGuardado);
        PlayerPrefs.Save();
    }

    /// <summary>Guarda la tienda si sigue en pie y vuelve al menú.</summary>
    public void VolverAlMenu()
    {
        if (!enQuiebra) Guardar();
        AbrirMenu();
    }

    /// <summary>Borra los objetos de la tienda de turno y deja el estado en limpio.</summary>
    private void LimpiarMundo()
    {
        // Stopping coroutines cancels any customer still due to come back, so the pending refund
        // and claim counters are zeroed with them. Otherwise every later save would keep
        // subtracting them.
        StopAllCoroutines();
        plataPorDevolver = reclamosPendientes = 0;
        foreach (Cliente c in clientes)
            if (c != null) Destroy(c.gameObject);
        clientes.Clear();

        // The whole array is cleared, not just the active slots, so no car is left in a slot
        // beyond the current capacity.
        for (int i = 0; i < autosEnLugar.Length; i++)
        {
            if (autosEnLugar[i] != null)
            {
                Destroy(autosEnLugar[i].gameObject);
                autosEnLugar[i] = null;
            }
        }

        avisos.Clear();
        flotantes.Clear();
        subasta.Clear();
        ganga = null;
        clienteActivo = null;
        clienteDelVendedor = null;
        enQuiebra = false;
        demoTerminada = false;
        festejoLeyenda = false;
        leyendaCelebrada = false;
        niveles.Clear();

        if (jugador != null) jugador.Detener();
    }

    private static bool TieneArgumento(string nombre)
    {
        foreach (string a in Environment.GetCommandLineArgs())
            if (string.Equals(a, nombre, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>Una tienda nueva: plata inicial, un auto en el salón y el primer consejo.</summary>
    private void EmpezarDeCero()
    {
        plata = Catalogo.PlataInicial;
        reputacion = 50f;
        totalVentas = 0;
        autosVendidos = 0;
        semana = 1;
        tiempoSemana = 0f;
        semanasEnRojo = 0;
        progresoLlamado = 0f;
        leyendaCelebrada = false;
        festejoLeyenda = false;
        niveles.Clear();

        // The starting car sits in slot 0, which is always free here because the slots were
        // emptied or never filled.
        var primero = new DatosAuto
        {
            modelo = 1,
            color = 4,
            estado = 0.62f,
            kilometros = 118000,
            preparacion = 0f,
            tieneFalla = false,
            precioCompra = 1900
        };
        PonerEnSalon(primero, 0);
        Avisar("¡Abriste tu agencia! Clickeá el auto para pulirlo antes de que llegue un cliente.", ColorBueno);
    }

    /// <summary>Lugar Update: todo lo que cambia con el tiempo pasa acá.</summary>
    private void Update()
    {
        LimpiarFlotantes();
        // Floating texts still expire on the final and bankruptcy screens, so they are pruned
        // before the early return.
        if (enQuiebra || demoTerminada || festejoLeyenda) return;

        if (!modoGuion)
        {
            AtenderClicks();
            AtenderTeclas();
            CorrerSemana();
            TraerClientes();
            CorrerSubasta();
        }

        // The staff keep working in scripted mode, so recordings still show them busy.
        TrabajarLavador();
        TrabajarVendedor();

        // This removes customers whose objects were destroyed, since Unity reports them as null.
        clientes.RemoveAll(c => c == null);
        if (clienteActivo != null && !clienteActivo.PuedeSerAtendido)
            clienteActivo = null;

        // Guardado automático cada tanto, además del de fin de semana y al cerrar.
        if (modoGuion) return;
        esperaGuardado -= Time.deltaTime;
        if (esperaGuardado <= 0f)
        {
            esperaGuardado = CadaCuantoGuardar;
            Guardar();
        }
    }

    private void OnApplicationQuit()
    {
        if (!enQuiebra && !modoGuion) Guardar();
    }

    /// <summary>
    /// Un click es una orden: el personaje CAMINA hasta el objetivo y recién ahí lo
    /// usa. Si nada se señaló, camina hasta el punto clickeado.
    /// </summary>
    private void AtenderClicks()
    {
        // No clicks are taken over the interface or while time is stopped.
        if (!Input.GetMouseButtonDown(0) || ratonSobreInterfaz || camara == null || Time.timeScale <= 0f)
            return;

        // The camera sits at z -10, so the point is flattened to z 0 for the 2D overlap test.
        Vector3 punto = camara.ScreenToWorldPoint(Input.mousePosition);
        punto.z = 0f;

        Cliente cliente = null;
        TelefonoMarca telefono = null;
        Auto auto = null;
        foreach (var col in Physics2D.OverlapPointAll(punto))
        {
            if (cliente == null) cliente = col.GetComponent<Cliente>();
            if (telefono == null) telefono = col.GetComponent<TelefonoMarca>();
            if (auto == null) auto = col.GetComponent<Auto>();
        }

        // When colliders overlap, a customer wins over the phone and the phone wins over a car.
        if (cliente != null && cliente.PuedeSerAtendido)
        {
            Cliente elegido = cliente;
            jugador.IrHacia(elegido.transform.position, () => RegatearCon(elegido));
            return;
        }
        if (telefono != null)
        {
            TelefonoMarca elegido = telefono;
            jugador.IrHacia(elegido.transform.position, () => Llamar(elegido));
            return;
        }
        if (auto != null)
        {
            Auto elegido = auto;
            jugador.IrHacia(elegido.transform.position, () => PrepararAuto(elegido));
            return;
        }

        jugador.IrHacia(punto, null);
    }

    private void AtenderTeclas()
    {
        if (clienteActivo != null && Time.timeScale > 0f)
        {
            if (Input.GetKeyDown(KeyCode.Space)) Vender(clienteActivo, false);
            else if (Input.GetKeyDown(KeyCode.Q)) DejarIr(clienteActivo);
        }
    }

    /// <summary>Tira los dados de la mano: salió el bono de la suerte o no.</summary>
    private float TirarManos(Vector3 donde)
    {
        // The lucky roll multiplies the click by 3. Its chance grows with the "manos" level.
        if (UnityEngine.Random.value < Mejoras.ProbabilidadTriple(Nivel("manos")))
        {
            Flotante("¡x3!", donde + new Vector3(0f, 0.9f, 0f), ColorOro, true);
            return 3f;
        }
        return 1f;
    }

    public void PrepararAuto(Auto auto)
    {
        if (auto == null) return;
        if (auto.EstaImpecable)
        {
            Flotante("¡Impecable!", auto.transform.position + Vector3.up * 0.8f, ColorBueno, false);
            return;
        }

        float fuerza = Mejoras.PreparacionPorClick(Nivel("pulidora")) * TirarManos(auto.transform.position);
        int cuanto = auto.Preparar(fuerza);
        Flotante("+" + Catalogo.Plata(cuanto), auto.transform.position + Vector3.up * 1.45f, ColorPlata, false);
        if (auto.EstaImpecable)
            Flotante("¡IMPECABLE!", auto.transform.position + Vector3.up * 2f, ColorOro, true);
    }

    /// <summary>Avanza la negociación del cliente si todavía no aceptó.</summary>
    public void RegatearCon(Cliente cliente)
    {
        if (cliente == null || !cliente.PuedeSerAtendido) return;
        // When the player haggles with the seller's customer, that customer goes back to the
        // player.
        if (clienteDelVendedor == cliente)
        {
            cliente.enManosDelVendedor = false;
            clienteDelVendedor = null;
        }
        clienteActivo = cliente;
        float labia = Mejoras.LabiaPorClick(Nivel("labia")) * TirarManos(cliente.transform.position);
        int probado = cliente.Regatear(labia);

        Vector3 arriba = cliente.transform.position + Vector3.up * 0.7f;
        if (probado > 0)
            Flotante("+" + Catalogo.Plata(probado), arriba, ColorPlata, false);
        else if (probado < 0)
            Flotante("¡No da más!", arriba, ColorMalo, false);

        if (cliente.SeFueEnojado)
        {
            CambiarReputacion(-2f);
            Avisar(cliente.nombre + " se cansó de que le insistas y se fue.", ColorMalo);
            clienteActivo = null;
        }
    }

    /// <summary>Un click al teléfono avanza el llamado; al completarse llega la ganga.</summary>
    public void Llamar(TelefonoMarca telefono)
    {
        telefono.Sonar();
        progresoLlamado += Mejoras.LlamadoPorClick(Nivel("agenda")) * TirarManos(telefono.transform.position);
        Flotante("Ring!", telefono.transform.position + Vector3.up * 0.6f, ColorPlata, false);

        if (progresoLlamado >= 1f)
        {
            // Progress resets to 0 and drops any excess. A new bargain replaces one that is still
            // unbought.
            progresoLlamado = 0f;
            ganga = NuevaOferta(gangaPorLlamado: true);
            Avisar("¡Un contacto te pasó un dato! Hay una ganga en la subasta: " + ganga.auto.Descripcion +
                   " a " + Catalogo.Plata(ganga.precio) + ".", ColorOro);
            Flotante("¡GANGA!", telefono.transform.position + Vector3.up * 1.1f, ColorOro, true);
            Sonidos.Tocar("ganga", 1f);
        }
    }

    public void Vender(Cliente cliente, bool porVendedor)
    {
        if (cliente == null || cliente.autoDeseado == null) return;
        Auto auto = cliente.autoDeseado;
        int precio = cliente.oferta;
        int ganancia = precio - auto.datos.precioCompra;

        bool eraImpecable = auto.EstaImpecable;
        bool teniaFalla = auto.datos.tieneFalla;
        string descripcion = auto.datos.Descripcion;
        // Level, flaws and description are read before the car leaves the salon. Comparing against
        // nivelAntes is what detects a level-up caused by this sale.
        int nivelAntes = NivelAgencia;

        plata += precio;
        totalVentas += precio;
        autosVendidos++;
        CambiarReputacion(eraImpecable ? 2f : 1f);

        Flotante("+" + Catalogo.Plata(precio), auto.transform.position + Vector3.up * 0.4f, ColorOro, true);
        Sonidos.Tocar("venta", 1f);
        string quien = porVendedor ? "Tu vendedor le vendió" : "Le vendiste";
        string caja = ganancia >= 0 ? "ganaste " + Catalogo.Plata(ganancia) : "perdiste " + Catalogo.Plata(-ganancia);
        Avisar(quien + " el " + descripcion + " a " + cliente.nombre + " por " + Catalogo.Plata(precio) + ": " + caja + ".",
               ganancia >= 0 ? ColorBueno : ColorMalo);

        SacarDelSalon(auto);
        cliente.autoDeseado = null;
        cliente.Irse();
        if (clienteActivo == cliente) clienteActivo = null;
        if (clienteDelVendedor == cliente) clienteDelVendedor = null;

        // The coroutine runs on this component, so the claim still arrives after the customer
        // object is gone.
        if (teniaFalla)
            StartCoroutine(VuelveElCliente(cliente.nombre, descripcion, precio));

        if (NivelAgencia > nivelAntes)
        {
            Avisar("¡Tu negocio creció! Ahora sos: " + Catalogo.NombreNivel[NivelAgencia] + ". Llegan autos mejores a la subasta.", ColorOro);
            RenovarSubasta();
            bool logo = EsDemo && !modoGuion && NivelAgencia >= NivelFinDemo;
            // The legend celebration plays once per shop, guarded by leyendaCelebrada, and never
            // in the demo or in scripted mode.
            bool leyenda = !EsDemo && !modoGuion && !leyendaCelebrada && NivelAgencia >= NivelFinal;
            Sonidos.Tocar(logo || leyenda ? "logo" : "nivel", 1f);
            if (leyenda) CelebrarLeyenda();
            if (EsDemo && !modoGuion && NivelAgencia >= NivelFinDemo) TerminarDemo();
        }
    }

    /// <summary>El fin largo de agencia: vender Autos de Leyenda saca la pantalla final.</summary>
    private void CelebrarLeyenda()
    {
        leyendaCelebrada = true;
        festejoLeyenda = true;
        clienteActivo = null;
        jugador.Detener();
        // Update stops while festejoLeyenda is set, until SeguirDespuesDeLeyenda clears it.
        Guardar();
    }

    /// <summary>"Seguir vendiendo" de la pantalla final: sigue habiendo tienda, sin repetir el festejo.</summary>
    public void SeguirDespuesDeLeyenda()
    {
        festejoLeyenda = false;
        Avisar("La agencia es tuya: seguí vendiendo todo lo que quieras.", ColorOro);
    }

    /// <summary>
    /// La demo llega a su fin cuando la tienda sube de nivel: ahí se abre la
    /// pantalla final.
    /// </summary>
    private void TerminarDemo()
    {
        demoTerminada = true;
        clienteActivo = null;
        jugador.Detener();
        // Saving here keeps the finished state, and Update stops while demoTerminada is set.
        Guardar();
    }

    /// <summary>Un auto con falla vuelve al cliente al rato y exige que le devuelvan parte.</summary>
    private System.Collections.IEnumerator VuelveElCliente(string nombre, string descripcion, int precio)
    {
        // The refund is 40% of the sale price, so a car sold for 5000 costs 2000 when the buyer
        // comes back.
        int devolucion = Mathf.RoundToInt(precio * 0.4f);
        // The pending totals go up before the wait so a save during the 7 seconds already counts
        // this claim, and come down before the real charge so it is never counted twice.
        plataPorDevolver += devolucion;
        reclamosPendientes++;
        yield return new WaitForSeconds(7f);
        plataPorDevolver -= devolucion;
        reclamosPendientes--;
        plata -= devolucion;
        CambiarReputacion(-6f);
        Avisar(nombre + " volvió furioso: el " + descripcion + " tenía una falla escondida. Le devolviste " +
               Catalogo.Plata(devolucion) + " y tu fama cayó.", ColorMalo);
    }

    public void DejarIr(Cliente cliente)
    {
        if (cliente == null) return;
        cliente.Irse();
        if (clienteActivo == cliente) clienteActivo = null;
        Avisar("Dejaste ir a " + cliente.nombre + ". Su oferta era muy baja.", ColorNeutro);
    }

    // ------------------------------------------------------------------
    // Tiempo y semanas
    // ------------------------------------------------------------------

    private void CorrerSemana()
    {
        tiempoSemana += Time.deltaTime;
        if (tiempoSemana < SegundosPorSemana) return;

        // Any leftover time past the week length is dropped, not carried into the next week.
        tiempoSemana = 0f;
        int gasto = GastoSemanal;
        plata -= gasto;
        Avisar("Fin de la semana " + semana + ": pagaste " + Catalogo.Plata(gasto) + " de alquiler y sueldos.",
               plata >= 0 ? ColorNeutro : ColorMalo);

        semana++;
        // Bankruptcy comes after SemanasEnRojoParaQuiebra weeks in a row in the red. One week at
        // zero or above resets the count.
        if (plata < 0)
        {
            semanasEnRojo++;
            // Returning here skips Guardar, so the save that Quebrar just deleted is not written
            // back.
            if (semanasEnRojo >= Catalogo.SemanasEnRojoParaQuiebra) { Quebrar(); return; }
            Avisar("¡Estás en rojo! Si la semana que viene seguís debiendo, quebrás.", ColorMalo);
        }
        else
        {
            semanasEnRojo = 0;
        }

        Guardar();
    }

    private void Quebrar()
    {
        enQuiebra = true;
        clienteActivo = null;
        jugador.Detener();
        // Deleting the save means a bankrupt shop can never be resumed. VolverAlMenu and
        // OnApplicationQuit skip saving for the same reason.
        if (!esGrabacion)
        {
            PlayerPrefs.DeleteKey(ClaveGuardado);
            PlayerPrefs.Save();
        }
    }

    public void EmpezarDeNuevo() => ArrancarPartida(true);

    // ------------------------------------------------------------------
    // Reputación y clientes
    // ------------------------------------------------------------------

    private void CambiarReputacion(float cambio)
    {
        // Reputation always stays between 0 and 100.
        reputacion = Mathf.Clamp(reputacion + cambio, 0f, 100f);
    }

    private void TraerClientes()
    {
        esperaCliente -= Time.deltaTime;
        if (esperaCliente > 0f) return;

        // Reputation 0 stretches the wait by 1.5, 50 by 1.125 and 100 by 0.75. The random factor
        // then adds up to 25% either way.
        float factorReputacion = Mathf.Lerp(1.5f, 0.75f, reputacion / 100f);
        esperaCliente = Catalogo.SegundosEntreClientesBase * Mejoras.FactorPublicidad(Nivel("publicidad")) * factorReputacion * UnityEngine.Random.Range(0.75f, 1.25f);

        // El peso es por LUGAR, no por auto: con espacio para dos autos iguales,
        // pesar por cantidad habría duplicado su chance de llevarse un cliente.
        var opciones = new List<Auto>();
        var pesos = new List<float>();
        float total = 0f;

        for (int i = 0; i < Lugares; i++)
        {
            Auto auto = autosEnLugar[i];
            // A car that already has an interested customer is skipped, so each car draws at most
            // one customer at a time.
            if (auto == null || auto.interesado != null) continue;

            // Lo que está listo y a buen precio es lo que más se vende.
            float peso = 1f + auto.datos.preparacion * 1.5f + (auto.EstaImpecable ? 1.5f : 0f);

            opciones.Add(auto);
            pesos.Add(peso);
            total += peso;
        }

        if (opciones.Count == 0) return;

        // Roulette pick: the roll is spread across the cumulative weights. The last option is the
        // fallback in case rounding leaves the roll just above zero after the loop.
        float tirada = UnityEngine.Random.value * total;
        Auto elegido = opciones[opciones.Count - 1];
        for (int i = 0; i < opciones.Count; i++)
        {
            tirada -= pesos[i];
            if (tirada <= 0f)
            {
                elegido = opciones[i];
                break;
            }
        }

        TraerClientePara(elegido, salon.Puerta);
    }

    /// <summary>Hace entrar a un cliente a buscar un auto concreto, desde donde se pida.</summary>
    public Cliente TraerClientePara(Auto auto, Vector3 desde)
    {
        Cliente cliente = new GameObject("Cliente").AddComponent<Cliente>();
        cliente.transform.position = desde;
        cliente.Configurar(auto, salon.Puerta, reputacion, Mejoras.PacienciaExtra(Nivel("carisma")), 30f);
        clientes.Add(cliente);
        return cliente;
    }

    // ------------------------------------------------------------------
    // Autos en el salón
    // ------------------------------------------------------------------

    /// <summary>
    /// Pone un auto concreto en el lugar que se pida, reemplazando lo que hubiera
    /// ahí. Para cuando el juego arma una tienda a medida o guarda su posición exacta;
    /// LugarLibre usa huecos.
    /// </summary>
    public Auto PonerAutoEn(DatosAuto datos, int lugar)
    {
        // Any slot in the array is accepted, even one beyond the current capacity.
        if (lugar < 0 || lugar >= autosEnLugar.Length) return null;
        if (autosEnLugar[lugar] != null) SacarDelSalon(autosEnLugar[lugar]);
        PonerEnSalon(datos, lugar);
        return autosEnLugar[lugar];
    }

    /// <summary>
    /// Fija el nivel de una mejora directo, sin cobrarla ni tocar la plata. Para
    /// armar una tienda a medida fuera del juego; redibuja los lugares enseguida.
    /// </summary>
    public void FijarNivelMejora(string id, int nivel)
    {
        niveles[id] = nivel;
        salon.MostrarLugares(Lugares);
    }

    // ------------------------------------------------------------------
    // Tareas automáticas
    // ------------------------------------------------------------------

    /// <summary>El lavador prepara solo, de a un auto: va por el más descuidado y despacio.</summary>
    private void TrabajarLavador()
    {
        int nivelLavador = Nivel("lavador");
        if (nivelLavador <= 0) return;

        Auto masSucio = null;
        for (int i = 0; i < Lugares; i++)
        {
            Auto auto = autosEnLugar[i];
            if (auto == null || auto.EstaImpecable) continue;
            if (masSucio == null || auto.datos.preparacion < masSucio.datos.preparacion)
                masSucio = auto;
        }

        if (masSucio != null)
            masSucio.datos.preparacion = Mathf.Min(1f, masSucio.datos.preparacion + Mejoras.LavadorPorSegundo(nivelLavador) * Time.deltaTime);
    }

    /// <summary>El vendedor atiende solo y cierra el trato sobre su presupuesto máximo.</summary>
    private void TrabajarVendedor()
    {
        int nivelVendedor = Nivel("vendedor");
        if (nivelVendedor <= 0) return;

        if (clienteDelVendedor != null)
        {
            // The seller lets the customer go if they stop waiting or the player takes them over.
            // A new customer is picked the next frame.
            if (!clienteDelVendedor.EstaEsperando || clienteDelVendedor == clienteActivo)
            {
                clienteDelVendedor.enManosDelVendedor = false;
                clienteDelVendedor = null;
                return;
            }
            tiempoVendedor -= Time.deltaTime;
            if (tiempoVendedor <= 0f)
            {
                Cliente cliente = clienteDelVendedor;
                // The seller always closes at a fixed share of the customer's maximum budget,
                // without haggling.
                cliente.oferta = Mathf.RoundToInt(cliente.presupuestoMaximo * Mejoras.VendedorCierraAl(nivelVendedor));
                Vender(cliente, true);
            }
            return;
        }

        // Toma al primero que ya espera un rato y no lo miró nadie.
        foreach (Cliente c in clientes)
        {
            if (c == null || !c.EstaEsperando || c == clienteActivo) continue;
            // Only customers who have waited at least 5 seconds are taken, which leaves the player
            // time to step in first.
            if (c.esperaInicial - c.esperaRestante < 5f) continue;
            clienteDelVendedor = c;
            c.enManosDelVendedor = true;
            tiempoVendedor = Mejoras.VendedorTarda(nivelVendedor);
            return;
        }
    }

    // ------------------------------------------------------------------
    // Subasta y compras
    // ------------------------------------------------------------------

    private void CorrerSubasta()
    {
        esperaSubasta -= Time.deltaTime;
        if (esperaSubasta <= 0f) RenovarSubasta();
    }

    /// <summary>Cambia en el acto los remates de hoy; no toca la plata. Para plantar una tienda.</summary>
    public void RenovarSubasta()
    {
        // Renewing also restarts the countdown. The phone bargain is left untouched.
        esperaSubasta = Catalogo.SegundosEntreOfertasSubasta;
        subasta.Clear();
        for (int i = 0; i < 3; i++)
            subasta.Add(NuevaOferta(false));
    }

    /// <summary>Renueva los remates de hoy pagando. Devuelve false si no hay plata.</summary>
    public bool RenovarSubastaPagando()
    {
        if (plata < Catalogo.CostoRenovarSubasta) return false;
        plata -= Catalogo.CostoRenovarSubasta;
        RenovarSubasta();
        return true;
    }

    /// <summary>
    /// This never returns a negative time, even when the countdown has run past zero.
    /// </summary>
    public float SegundosParaNuevaSubasta => Mathf.Max(0f, esperaSubasta);

    private OfertaSubasta NuevaOferta(bool gangaPorLlamado)
    {
        // Only models up to agency level 3 can appear. Models at the current level weigh 4, one
        // level below 1.5, and older ones 0.4.
        int nivel = Mathf.Min(NivelAgencia, 3);
        var opciones = new List<int>();
        var pesos = new List<float>();
        float total = 0f;
        for (int i = 0; i < Catalogo.Modelos.Length; i++)
        {
            int nAuto = Catalogo.Modelos[i].nivelAgencia;
            if (nAuto > nivel) continue;
            float peso = nAuto == nivel ? 4f : (nAuto == nivel - 1 ? 1.5f : 0.4f);
            opciones.Add(i);
            pesos.Add(peso);
            total += peso;
        }

        float tirada = UnityEngine.Random.value * total;
        int elegido = opciones[opciones.Count - 1];
        for (int i = 0; i < opciones.Count; i++)
        {
            tirada -= pesos[i];
            if (tirada <= 0f) { elegido = opciones[i]; break; }
        }

        float estado = UnityEngine.Random.Range(0.3f, 1f);
        // Worse condition raises the chance of a hidden flaw: condition 0.3 adds 0.105 on top of
        // the base probability.
        float chanceFalla = Catalogo.ProbabilidadFalla + (1f - estado) * 0.15f;
        var datos = new DatosAuto
        {
            modelo = elegido,
            color = UnityEngine.Random.Range(0, Catalogo.ColoresAuto.Length),
            estado = estado,
            kilometros = Mathf.RoundToInt((1f - estado) * 230000f + UnityEngine.Random.Range(5000f, 40000f)),
            preparacion = 0f,
            tieneFalla = UnityEngine.Random.value < chanceFalla
        };

        int precio = Catalogo.PrecioSubasta(datos.Modelo, estado, Mejoras.DescuentoSubasta(Nivel("contacto")));
        // A tip from the phone is always flawless and costs 55% of the normal price.
        if (gangaPorLlamado)
        {
            datos.tieneFalla = false;
            precio = Mathf.RoundToInt(precio * 0.55f);
        }
        // The purchase price is stored after any discount, so the profit on a later sale is
        // measured against what was really paid.
        datos.precioCompra = precio;

        return new OfertaSubasta { auto = datos, precio = precio, esGanga = gangaPorLlamado };
    }

    /// <summary>Devuelve el primer lugar libre del salón, o -1 si está lleno.</summary>
    public int LugarLibre()
    {
        for (int i = 0; i < Lugares; i++)
            if (autosEnLugar[i] == null) return i;
        return -1;
    }

    /// <summary>Compra. Devuelve null si le salió bien o un mensaje con el error.</summary>
    public string Comprar(OfertaSubasta oferta)
    {
        if (oferta == null) return "No hay nada para comprar.";
        if (plata < oferta.precio) return "No te alcanza la plata.";
        int lugar = LugarLibre();
        if (lugar < 0) return "No tenés lugar en el salón. Vendé un auto o ampliá.";

        plata -= oferta.precio;
        Sonidos.Tocar("compra", 1f);
        PonerEnSalon(oferta.auto, lugar);

        // The bargain is kept outside the auction list, so it is cleared on its own.
        if (oferta == ganga) ganga = null;
        else subasta.Remove(oferta);

        string extra = "";
        if (oferta.auto.tieneFalla && Nivel("mecanico") > 0)
            extra = " Ojo: tu mecánico te avisó que tiene una falla.";
        Avisar("Compraste un " + oferta.auto.Descripcion + " por " + Catalogo.Plata(oferta.precio) + "." + extra, ColorNeutro);
        return null;
    }

    private void PonerEnSalon(DatosAuto datos, int lugar)
    {
        var go = new GameObject("Auto " + datos.Descripcion);
        go.transform.position = salon.lugares[lugar];
        var auto = go.AddComponent<Auto>();
        auto.Configurar(datos, lugar);
        autosEnLugar[lugar] = auto;
    }

    private void SacarDelSalon(Auto auto)
    {
        if (auto == null) return;
        // The slot is cleared only if it still holds this car, so a car already replaced does not
        // empty its successor's slot.
        if (auto.lugar >= 0 && auto.lugar < autosEnLugar.Length && autosEnLugar[auto.lugar] == auto)
            autosEnLugar[auto.lugar] = null;
        Destroy(auto.gameObject);
    }

    // ------------------------------------------------------------------
    // Mejoras
    // ------------------------------------------------------------------

    public int CostoMejora(Mejora mejora) => mejora.CostoDelNivel(Nivel(mejora.id));

    public bool MejoraAlMaximo(Mejora mejora) => Nivel(mejora.id) >= mejora.nivelMaximo;

    /// <summary>Cobra y sube un nivel. Devuelve null si le salió bien o un mensaje con el error.</summary>
    public string ComprarMejora(Mejora mejora)
    {
        if (MejoraAlMaximo(mejora)) return "Ya está al máximo.";
        int costo = CostoMejora(mejora);
        if (plata < costo) return "No te alcanza la plata.";

        plata -= costo;
        Sonidos.Tocar("mejora", 1f);
        niveles[mejora.id] = Nivel(mejora.id) + 1;
        if (mejora.id == "salon") salon.MostrarLugares(Lugares);

        string sueldo = mejora.sueldoPorNivel > 0 ? " Cobra " + Catalogo.Plata(mejora.sueldoPorNivel) + " por semana." : "";
        Avisar("Mejoraste " + mejora.nombre + " a nivel " + Nivel(mejora.id) + "." + sueldo, ColorBueno);
        return null;
    }

    // ------------------------------------------------------------------
    // Mensajes
    // ------------------------------------------------------------------

    public void Flotante(string texto, Vector3 posicion, Color color, bool grande = false)
    {
        flotantes.Add(new TextoFlotante { texto = texto, posicion = posicion, color = color, nacido = Time.time, grande = grande });
    }

    public void Avisar(string texto, Color color)
    {
        avisos.Add(new Aviso { texto = texto, color = color, nacido = Time.time });
        while (avisos.Count > 6) avisos.RemoveAt(0);
    }

    private void LimpiarFlotantes()
    {
        // Floating texts live 1.2 seconds.
        flotantes.RemoveAll(f => Time.time - f.nacido > 1.2f);
    }

    // ------------------------------------------------------------------
    // Guardado
    // ------------------------------------------------------------------

    /// <summary>Guarda la tienda en curso; en el menú o grabando no hace nada.</summary>
    public void Guardar()
    {
        if (enMenu || esGrabacion) return;

        // The save applies pending complaints in advance because their coroutines are stopped on
        // reload and would never run. Money drops by the refund still owed, and reputation drops 6
        // per claim, the same 6 that VuelveElCliente takes. For example, 10000 with one pending
        // 2000 refund and reputation 70 is saved as 8000 and 64.
        var guardado = new Guardado
        {
            plata = plata - plataPorDevolver,
            reputacion = Mathf.Max(0f, reputacion - 6f * reclamosPendientes),
            totalVentas = totalVentas,
            autosVendidos = autosVendidos,
            semana = semana,
            tiempoSemana = tiempoSemana,
            semanasEnRojo = semanasEnRojo,
            progresoLlamado = progresoLlamado,
            leyendaCelebrada = leyendaCelebrada
        };
        foreach (KeyValuePair<string, int> par in niveles)
            guardado.mejoras.Add(new NivelMejora { id = par.Key, nivel = par.Value });
        for (int i = 0; i < autosEnLugar.Length; i++)
            if (autosEnLugar[i] != null)
                guardado.autos.Add(new AutoGuardado { datos = autosEnLugar[i].datos, lugar = i });

        PlayerPrefs.SetString(ClaveGuardado, JsonUtility.ToJson(guardado));
        PlayerPrefs.Save();
    }

    /// <summary>Retoma la tienda guardada. Devuelve false si no hay o no se pudo leer.</summary>
    private bool Cargar()
    {
        if (esGrabacion || !PlayerPrefs.HasKey(ClaveGuardado)) return false;

        Guardado guardado;
        try
        {
            guardado = JsonUtility.FromJson<Guardado>(PlayerPrefs.GetString(ClaveGuardado));
        }
        catch (Exception e)
        {
            // When reading fails, ArrancarPartida falls back to a fresh shop.
            Debug.LogWarning("No se pudo leer la partida guardada: " + e.Message);
            return false;
        }
        if (guardado == null) return false;

        plata = guardado.plata;
        reputacion = guardado.reputacion;
        totalVentas = guardado.totalVentas;
        autosVendidos = guardado.autosVendidos;
        // The week is never loaded below 1.
        semana = Mathf.Max(1, guardado.semana);
        tiempoSemana = guardado.tiempoSemana;
        semanasEnRojo = guardado.semanasEnRojo;
        progresoLlamado = guardado.progresoLlamado;
        // Reaching the final level through total sales also counts as celebrated, so a save at the
        // top level never replays the celebration.
        leyendaCelebrada = guardado.leyendaCelebrada || Catalogo.NivelPorGanancia(totalVentas) >= NivelFinal;

        // Upgrade levels are restored before the cars because Lugares depends on the "salon"
        // level. A car whose slot lies beyond the current capacity, or whose slot is already
        // taken, is dropped.
        niveles.Clear();
        foreach (NivelMejora m in guardado.mejoras)
            niveles[m.id] = m.nivel;

        foreach (AutoGuardado a in guardado.autos)
            if (a.lugar >= 0 && a.lugar < Lugares && autosEnLugar[a.lugar] == null)
                PonerEnSalon(a.datos, a.lugar);

        Avisar("Bienvenido de vuelta a tu " + Catalogo.NombreNivel[NivelAgencia].ToLower() + ".", ColorBueno);
        return true;
    }

    // ------------------------------------------------------------------
    // Estado compartido
    // ------------------------------------------------------------------

    private const string ClaveGuardado = "agencia_de_vehiculos_guardado";
    private const float CadaCuantoGuardar = 20f;
    private const float SegundosPorSemana = Catalogo.DuracionSemana;
    private const int MaximoLugares = Catalogo.LugaresMaximos;
    public const int NivelFinDemo = 1;
    public const int CapaGente = 15;

    public static readonly bool EsDemo = false;
    public static readonly Color ColorBueno = new Color(0.45f, 0.85f, 0.45f);
    public static readonly Color ColorMalo = new Color(0.95f, 0.4f, 0.35f);
    public static readonly Color ColorNeutro = new Color(0.85f, 0.85f, 0.85f);
    public static readonly Color ColorOro = new Color(1f, 0.82f, 0.25f);
    public static readonly Color ColorPlata = new Color(0.55f, 0.92f, 0.55f);

    public float reputacion = 50f;     // 0 a 100
    public int semana = 1;
    public bool enQuiebra;
    public bool modoGuion;            // en la vitrina no corre nada
    public bool demoTerminada;
    public bool festejoLeyenda;
    public bool leyendaCelebrada;
    public bool esGrabacion;
    public bool enMenu;
    private readonly Dictionary<string, int> niveles = new Dictionary<string, int>();
    public readonly Auto[] autosEnLugar = new Auto[MaximoLugares];
    public readonly List<Cliente> clientes = new List<Cliente>();
    public readonly List<OfertaSubasta> subasta = new List<OfertaSubasta>();
    public readonly List<TextoFlotante> flotantes = new List<TextoFlotante>();
    public readonly List<Aviso> avisos = new List<Aviso>();
    public long plata;
    public long totalVentas;
    public int autosVendidos;

    public float tiempoSemana;
    public int semanasEnRojo;
    public float progresoLlamado;
    private int plataPorDevolver, reclamosPendientes; // autos con falla vendidos cuyo cliente todavía no volvió
    public OfertaSubasta ganga;
    public Cliente clienteActivo;
    public Salon salon;
    public Jugador jugador;
    public Camera camara;
    public bool ratonSobreInterfaz;

    private float esperaSubasta;
    private Cliente clienteDelVendedor;
    private float tiempoVendedor;
    private float esperaCliente = 4f;
    private float esperaGuardado = CadaCuantoGuardar;
}
