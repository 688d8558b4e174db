using UnityEngine;

/// <summary>
/// Cliente que entra a la propiedad y camina hasta un auto para negociar.
/// Tiene un presupuesto oculto (lo que estaria dispuesto a pagar), una paciencia y una
/// cantidad de tiempo de espera.
/// </summary>
public class Cliente : MonoBehaviour
{
    // --- Datos de la visita ---
    public int presupuestoMaximo;   // el techo de lo que esta dispuesto a pagar (oculto)
    public int oferta;              // lo que esta ofreciendo ahora
    public int paciencia;           // cuanto aguanta antes de irse enojado
    public int pacienciaInicial;
    public float esperaRestante;    // segundos antes de aburrirse y marcharse
    public float esperaInicial;

    public Auto autoDeseado;
    public string nombre;
    public bool enManosDelVendedor;

    // --- Estado ---
    private enum Estado { Entrando, Esperando, Regateando, Yendose }
    private Estado estado = Estado.Entrando;

    public float velocidad = 2.4f;
    private Vector3 destino;
    private Vector3 salida;
    private float pulso;
    private bool seFueEnojado;

    private static readonly string[] Nombres = {
        "Don Ramón", "Marta", "El Tano", "Gladys", "Rubén", "Silvina", "Carlitos",
        "Doña Elsa", "Facundo", "Marisa", "El Ruso", "Paula", "Héctor", "Romina",
        "Beto", "Liliana", "Nacho", "Graciela", "Toto", "Vero"
    };

    // Colores para variar la apariencia de cada cliente
    static readonly Color[] Ropas = {
        new Color(0.30f, 0.45f, 0.70f), new Color(0.70f, 0.30f, 0.30f), new Color(0.35f, 0.60f, 0.35f),
        new Color(0.65f, 0.55f, 0.25f), new Color(0.50f, 0.35f, 0.60f), new Color(0.85f, 0.85f, 0.85f),
        new Color(0.25f, 0.25f, 0.28f), new Color(0.80f, 0.50f, 0.20f)
    };
    static readonly Color[] Pieles = {
        new Color(0.96f, 0.82f, 0.68f), new Color(0.86f, 0.68f, 0.52f), new Color(0.68f, 0.50f, 0.36f), new Color(0.50f, 0.35f, 0.24f)
    };
    static readonly Color[] Gorras = {
        new Color(0.80f, 0.18f, 0.16f), new Color(0.18f, 0.30f, 0.65f), new Color(0.95f, 0.95f, 0.92f), new Color(0.20f, 0.45f, 0.25f)
    };
    // colores de pelo
    static readonly Color[] Pelos = {
        new Color(0.15f, 0.10f, 0.06f), new Color(0.40f, 0.25f, 0.12f), new Color(0.85f, 0.70f, 0.35f),
        new Color(0.55f, 0.55f, 0.55f), new Color(0.08f, 0.07f, 0.07f), new Color(0.60f, 0.25f, 0.12f)
    };
    static readonly string[] Mujeres = { "Marta", "Gladys", "Silvina", "Doña Elsa", "Marisa", "Paula", "Romina", "Liliana", "Graciela", "Vero" };

    static Sprites.Peinado ElegirPeinado(string quien)
    {
        var opciones = System.Array.IndexOf(Mujeres, quien) >= 0
            ? new[] { Sprites.Peinado.Largo, Sprites.Peinado.Rodete, Sprites.Peinado.Rulos, Sprites.Peinado.Largo }
            : new[] { Sprites.Peinado.Corto, Sprites.Peinado.Pelado, Sprites.Peinado.Gorra, Sprites.Peinado.Corto, Sprites.Peinado.Rulos };
        return opciones[Random.Range(0, opciones.Length)];
    }

    public void Configurar(Auto auto, Vector3 puerta, float reputacion, int pacienciaExtra, float esperaBase)
    {
        autoDeseado = auto;
        // Claims the car. Irse releases it only if this client still holds it.
        auto.interesado = this;
        salida = puerta;
        nombre = Nombres[Random.Range(0, Nombres.Length)];

        // Un negocio con buena reputacion atrae gente que paga un poco mas, y al reves.
        float factorRep = Mathf.Lerp(0.9f, 1.15f, reputacion / 100f);

        // El techo parte del valor aparente del auto, con algo de variacion.
        presupuestoMaximo = Mathf.RoundToInt(auto.datos.ValorAparente * Random.Range(0.86f, 1.14f) * factorRep);
        // Arranca por debajo del techo: empieza poniendo oferta y va subiendo a base de regateo.
        // Si arrancara pagando todo de entrada, no habria negociacion y se vendria todo por el precio de lista.
        oferta = Mathf.RoundToInt(presupuestoMaximo * Random.Range(0.6f, 0.74f));

        // The int Random.Range(-2, 3) yields −2 to 2. With no extra and reputation 60: 9 + 3 = 12,
        // give or take 2.
        pacienciaInicial = 9 + pacienciaExtra + Mathf.RoundToInt(reputacion / 20f) + Random.Range(-2, 3);
        // Never below 4, whatever pacienciaExtra holds, even a negative value.
        pacienciaInicial = Mathf.Max(4, pacienciaInicial);
        paciencia = pacienciaInicial;
        // Waiting time is 80–120% of esperaBase.
        esperaInicial = esperaBase * Random.Range(0.8f, 1.2f);
        esperaRestante = esperaInicial;

        // Le damos una apariencia distinta
        var anim = gameObject.AddComponent<AnimadorPersona>();
        anim.Configurar(Sprites.Gente(new Sprites.Aspecto
        {
            ropa = Ropas[Random.Range(0, Ropas.Length)],
            piel = Pieles[Random.Range(0, Pieles.Length)],
            pelo = Pelos[Random.Range(0, Pelos.Length)],
            peinado = ElegirPeinado(nombre),
            gorra = Gorras[Random.Range(0, Gorras.Length)],
            traje = Random.value < 0.12f
        }), Juego.CapaGente);

        // Que se le pueda clickear
        var col = gameObject.AddComponent<CircleCollider2D>();
        // Click area for picking this client.
        col.radius = 0.42f;

        // Stands 1.45 below the car, with a random sideways offset of up to 0.6.
        destino = auto.transform.position + new Vector3(Random.Range(-0.6f, 0.6f), -1.45f, 0f);
    }

    // ------------------------------------------------------------------
    // Negociacion
    // ------------------------------------------------------------------

    /// <summary>
    /// El vendedor regatea y el cliente sube su oferta segun la labia.
    /// Devuelve cuanto subio, 0 si no puede ser atendido o -1 si ya no hay margen.
    /// </summary>
    public int Regatear(float labia)
    {
        // While walking in or leaving nothing changes, and 0 is returned.
        if (!PuedeSerAtendido) return 0;
        estado = Estado.Regateando;
        pulso = 1f;

        // Insisting at the ceiling costs 2 patience instead of 1, so it can send the client away
        // angry.
        if (oferta >= presupuestoMaximo)
        {
            // Ya dio todo: se planta. Pierde paciencia y no sube.
            paciencia -= 2;
            RevisarPaciencia();
            return -1; // senal de "no hay mas margen"
        }

        // Cada propuesta mueve la oferta un poco mas hacia arriba y gasta paciencia
        int anterior = oferta;
        // Step is a share of the ceiling, at least 1. E.g. ceiling 10000, labia 0.03 → +300 per
        // try.
        int paso = Mathf.Max(1, Mathf.RoundToInt(presupuestoMaximo * labia));
        oferta = Mathf.Min(presupuestoMaximo, oferta + paso);
        paciencia--;
        RevisarPaciencia();
        // Capped at the ceiling, so the reported rise can be smaller than the step.
        return oferta - anterior;
    }

    private void RevisarPaciencia()
    {
        if (paciencia <= 0)
        {
            // Set before Irse so SeFueEnojado and HumorActual already read angry this frame.
            seFueEnojado = true;
            Irse();
        }
    }

    public void Irse()
    {
        // Repeat calls do nothing, so the car is released and the exit chosen once only.
        if (estado == Estado.Yendose) return;
        estado = Estado.Yendose;
        destino = salida;
        // Libera el auto para que otro cliente pueda llegar
        if (autoDeseado != null && autoDeseado.interesado == this) autoDeseado.interesado = null;
    }

    public bool EstaEsperando { get { return estado == Estado.Esperando; } }
    public bool EstaRegateando { get { return estado == Estado.Regateando; } }
    public bool SeEstaYendo { get { return estado == Estado.Yendose; } }
    public bool PuedeSerAtendido { get { return estado == Estado.Esperando || estado == Estado.Regateando; } }

    /// <summary>0 = lejos de su techo, 1 = ya ofrece todo lo que puede pagar</summary>
    public float Cercania { get { return presupuestoMaximo <= 0 ? 0f : (float)oferta / presupuestoMaximo; } }

    public bool SeFueEnojado { get { return seFueEnojado; } }

    /// <summary>Humor del cliente, para la gestualidad de la cara. Es una derivacion de lo que
    /// ya simula: la paciencia que le queda y lo cerca que esta de su presupuesto.</summary>
    public Humor HumorActual
    {
        get
        {
            // Checked in this order: angry beats at-the-limit, which beats doubting (offer at 92%
            // or more of the ceiling).
            if (seFueEnojado || paciencia <= 0) return Humor.Enojado;
            if (oferta >= presupuestoMaximo) return Humor.AlLimite;
            if (Cercania >= 0.92f) return Humor.Dudando;
            return Humor.Tranquilo;
        }
    }

    void Update()
    {
        // Mientras espera, el tiempo empuja a la fila: si nadie lo atiende, se cansa y se va.
        // (Se detiene mientras lo esta atendiendo el vendedor.)
        if (estado == Estado.Esperando && !enManosDelVendedor)
        {
            // The wait counts down only while waiting and not being served by the salesperson.
            esperaRestante -= Time.deltaTime;
            if (esperaRestante <= 0f) Irse();
        }

        // Si estaba negociando y el auto ya no esta, se va
        if (estado == Estado.Esperando || estado == Estado.Regateando)
        {
            // A destroyed car compares equal to null under Unity's object equality, so this also
            // covers a sold or removed car.
            if (autoDeseado == null) Irse();
        }

        // Movimiento hacia el destino
        Vector3 dir = destino - transform.position;
        // Arrival tolerance is 0.02 units (the threshold is that squared).
        if (dir.sqrMagnitude > 0.0004f)
        {
            float paso = velocidad * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, destino, paso);
            // Orienta al cliente hacia donde camina
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // AnimadorPersona reads this rotation in LateUpdate, after Update, to pick the facing,
            // and then clears it.
            transform.rotation = Quaternion.Euler(0, 0, ang);
        }
        else
        {
            // Llego al destino
            if (estado == Estado.Entrando) estado = Estado.Esperando;
            else if (estado == Estado.Yendose)
            {
                // Returning right away keeps the rest of Update off an object already queued for
                // destruction.
                Destroy(gameObject);
                return;
            }
            // Si estaba parado para negociar, mira al auto
            if (autoDeseado != null && (estado == Estado.Esperando || estado == Estado.Regateando))
            {
                Vector3 hacia = autoDeseado.transform.position - transform.position;
                float ang = Mathf.Atan2(hacia.y, hacia.x) * Mathf.Rad2Deg;
                // AnimadorPersona only reads rotation when the person isn't moving, so this is
                // what turns a standing client toward the car.
                transform.rotation = Quaternion.Euler(0, 0, ang);
            }
        }

        // Pequeña escala de "pulso" cuando propone algo nuevo
        pulso = Mathf.MoveTowards(pulso, 0f, Time.deltaTime * 6f);
        float s = 1f + pulso * 0.12f;
        transform.localScale = new Vector3(s, s, 1f);
    }
}
