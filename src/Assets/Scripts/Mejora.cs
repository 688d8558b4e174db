using UnityEngine;

/// <summary>Una mejora que se compra por niveles: cada nivel cuesta más y, si es un empleado, cobra sueldo por nivel.</summary>
public class Mejora
{
    public string id;
    public string nombre;
    public string descripcion;
    public TipoMejora tipo;
    public int costoBase;
    /// <summary>
    /// The cost multiplier per level. A value of 1 keeps every level at costoBase.
    /// </summary>
    public float crecimiento;
    /// <summary>
    /// CostoDelNivel does not check this limit.
    /// </summary>
    public int nivelMaximo;
    public int sueldoPorNivel;

    public Mejora(string id, string nombre, string descripcion, TipoMejora tipo, int costoBase,
        float crecimiento, int nivelMaximo, int sueldoPorNivel = 0)
    {
        this.id = id;
        this.nombre = nombre;
        this.descripcion = descripcion;
        this.tipo = tipo;
        this.costoBase = costoBase;
        this.crecimiento = crecimiento;
        this.nivelMaximo = nivelMaximo;
        this.sueldoPorNivel = sueldoPorNivel;
    }

    /// <summary>Lo que cuesta pasar del nivel actual al siguiente.</summary>
    public int CostoDelNivel(int nivelActual)
    {
        // Example for Pulidora (400, 1.55): level 0 to 1 costs 400, then 620, then 961.
        return Mathf.RoundToInt(costoBase * Mathf.Pow(crecimiento, nivelActual));
    }
}

/// <summary>
/// Tres familias:
/// - Click: lo que hacés con las manos en el auto actual.
/// - Empleado: ayuda solo aunque no estés, y cobra sueldo.
/// - Negocio: publicidad, más lugar en el salón, mejores precios en la subasta.
/// </summary>
public static class Mejoras
{
    /// <summary>Todas las mejoras. El orden es el que se ve.</summary>
    public static readonly Mejora[] Todas =
    {
        new Mejora("pulidora", "Pulidora", "Cada click prepara más el auto.",
            TipoMejora.Click, 400, 1.55f, 15, 0),
        new Mejora("labia", "Curso de ventas", "Cada click de regateo sube más la oferta.",
            TipoMejora.Click, 500, 1.6f, 12, 0),
        new Mejora("agenda", "Agenda de contactos", "Cada llamado avanza más hacia la próxima ganga.",
            TipoMejora.Click, 450, 1.6f, 12, 0),
        new Mejora("manos", "Manos de oro", "Probabilidad de que un click valga triple.",
            TipoMejora.Click, 800, 1.7f, 8, 0),
        new Mejora("carisma", "Carisma", "Los clientes aguantan más clicks de regateo.",
            TipoMejora.Click, 350, 1.5f, 10, 0),

        new Mejora("lavador", "Lavador", "Prepara solo el auto menos preparado del salón.",
            TipoMejora.Empleado, 1500, 1.8f, 6, 80),
        new Mejora("vendedor", "Vendedor", "Atiende solo a los clientes que esperan y cierra la venta.",
            TipoMejora.Empleado, 4000, 2f, 4, 220),

        new Mejora("publicidad", "Publicidad", "Los clientes llegan más seguido.",
            TipoMejora.Negocio, 600, 1.65f, 10, 0),
        new Mejora("salon", "Ampliar el salón", "Un lugar más para exhibir autos. Sube el alquiler.",
            TipoMejora.Negocio, 2500, 1.9f, 5, 0),
        new Mejora("contacto", "Contacto en la subasta", "Los autos de la subasta salen más baratos.",
            TipoMejora.Negocio, 1200, 1.8f, 4, 0),
        new Mejora("mecanico", "Mecánico de confianza", "Ves las fallas escondidas antes de comprar.",
            TipoMejora.Negocio, 3000, 1f, 1, 0),
    };

    /// <summary>
    /// Returns the first match, so ids in Todas must be unique. Returns null for an unknown id.
    /// </summary>
    public static Mejora Buscar(string id)
    {
        foreach (Mejora m in Todas)
            if (m.id == id) return m;
        return null;
    }

    // Lo que da cada mejora, según su nivel.

    public static float PreparacionPorClick(int nivel) { return 0.02f + nivel * 0.02f; }
    /// <summary>
    /// At the top level of 12 this gives 0.097 per click.
    /// </summary>
    public static float LabiaPorClick(int nivel) { return 0.025f + nivel * 0.006f; }
    /// <summary>
    /// At the top level of 12 this gives 0.22 per click.
    /// </summary>
    public static float LlamadoPorClick(int nivel) { return 0.04f + nivel * 0.015f; }
    /// <summary>
    /// At the top level of 8 this is a 0.48 chance.
    /// </summary>
    public static float ProbabilidadTriple(int nivel) { return nivel * 0.06f; }
    /// <summary>
    /// At the top level of 10 this gives 20 extra clicks.
    /// </summary>
    public static int PacienciaExtra(int nivel) { return nivel * 2; }

    /// <summary>Lavador: preparación por segundo.</summary>
    public static float LavadorPorSegundo(int nivel) { return nivel * 0.012f; }

    /// <summary>Vendedor: valor al que cierra la venta.</summary>
    public static float VendedorCierraAl(int nivel) { return 0.84f + nivel * 0.025f; }
    /// <summary>Vendedor: segundos que tarda, menos a mayor nivel y nunca menos de 3.</summary>
    public static float VendedorTarda(int nivel) { return Mathf.Max(3f, 9f - nivel * 1.5f); }

    /// <summary>Factor que acorta la espera entre clientes con publicidad.</summary>
    public static float FactorPublicidad(int nivel) { return Mathf.Pow(0.88f, nivel); }

    /// <summary>Descuento en la subasta: 5% por nivel.</summary>
    public static float DescuentoSubasta(int nivel) { return nivel * 0.05f; }
}
