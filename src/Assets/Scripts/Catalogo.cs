using System;
using System.Text;
using UnityEngine;

[Serializable]
public class ModeloAuto
{
    public string nombre;
    public Carroceria carroceria;
    public int precioBase;   // de $1800 (Fitito) a $120000 (superdeportivo)
    public int nivelAgencia; // a partir de qué escalón de negocio empieza a aparecer en la subasta
    public ModeloAuto(string nombre, Carroceria carroceria, int precioBase, int nivelAgencia)
    {
        this.nombre = nombre;
        this.carroceria = carroceria;
        this.precioBase = precioBase;
        this.nivelAgencia = nivelAgencia;
    }
}

// Todo lo que es "de juego" y no cambia mientras se está jugando: modelos,
// colores y los números de referencia.
public static class Catalogo
{
    public const int PlataInicial = 5000;
    public const int LugaresIniciales = 3;
    public const int LugaresMaximos = 8;

    // Duración de la semana, en segundos de juego.
    public const float DuracionSemana = 90f;

    // Lo que cuesta tener el local abierto, por semana. Crece con los lugares extra.
    public const int AlquilerBase = 300;
    public const int AlquilerPorLugarExtra = 150;

    // Después de esta cantidad de semanas seguidas en rojo, el negocio no se recupera.
    public const int SemanasEnRojoParaQuiebra = 2;

    // Preparación y fallas: lo que diferencia un auto que se vende solo de uno que
    // hay que rogarle a la suerte.
    public const float BonoPreparacionMaximo = 0.3f;   // +30% con la preparación al máximo
    public const float CastigoFalla = 0.4f;            // -40% si tiene una falla escondida
    public const float ProbabilidadFalla = 0.22f;      // que el auto tenga una falla escondida

    public const float SegundosEntreClientesBase = 14f;

    // La subasta renueva sus ofertas sola; renovarla antes tiene su costo.
    public const float SegundosEntreOfertasSubasta = 45f;
    public const int CostoRenovarSubasta = 50;

    /// <summary>
    /// DatosAuto.modelo stores the position in this array, so reordering or removing entries
    /// changes which model existing data points to.
    /// </summary>
    public static readonly ModeloAuto[] Modelos =
    {
        new ModeloAuto("Fitito 600",        Carroceria.Compacto,   1800,   0),
        new ModeloAuto("Sedán Rural",       Carroceria.Sedan,      3200,   0),
        new ModeloAuto("Furgón Viejo",      Carroceria.Furgon,     2600,   0),
        new ModeloAuto("Hatch Urbano",      Carroceria.Compacto,   6500,   1),
        new ModeloAuto("Pickup Campera",    Carroceria.Pickup,     9800,   1),
        new ModeloAuto("Sedán Ejecutivo",   Carroceria.Sedan,     12000,   1),
        new ModeloAuto("SUV Familiar",      Carroceria.Suv,       22000,   2),
        new ModeloAuto("Pickup 4x4 Full",   Carroceria.Pickup,    28000,   2),
        new ModeloAuto("Coupé Sport",       Carroceria.Deportivo, 31000,   2),
        new ModeloAuto("SUV de Lujo",       Carroceria.Suv,       55000,   3),
        new ModeloAuto("Gran Turismo",      Carroceria.Deportivo, 68000,   3),
        new ModeloAuto("Superdeportivo",    Carroceria.Deportivo, 120000,  3),
    };

    /// <summary>
    /// Parallel to NombresColor and indexed by DatosAuto.color, so keep both the same length and
    /// order.
    /// </summary>
    public static readonly Color[] ColoresAuto =
    {
        new Color(0.80f, 0.16f, 0.15f), // rojo
        new Color(0.16f, 0.36f, 0.78f), // azul
        new Color(0.92f, 0.92f, 0.90f), // blanco
        new Color(0.13f, 0.13f, 0.15f), // negro
        new Color(0.55f, 0.57f, 0.60f), // gris
        new Color(0.20f, 0.55f, 0.28f), // verde
        new Color(0.93f, 0.72f, 0.12f), // amarillo
        new Color(0.45f, 0.22f, 0.55f), // violeta
    };

    public static readonly string[] NombresColor =
        { "rojo", "azul", "blanco", "negro", "gris", "verde", "amarillo", "violeta" };

    // Ganancia acumulada deja convertirte de taller familiar a negocio grande.
    public static readonly long[] UmbralNivel =
        { 0, 25_000, 150_000, 800_000, 3_000_000 };
    /// <summary>
    /// Parallel to UmbralNivel, with one name per level.
    /// </summary>
    public static readonly string[] NombreNivel =
        { "Garaje de barrio", "Agencia", "Concesionaria", "Imperio automotor", "Leyenda del rubro" };

    // Valor actual de un auto: depende de su estado, de su "preparación" (lavarlo y
    // alistarlo para la exhibición) y de si tiene o no una falla escondida.
    public static int Valor(ModeloAuto modelo, float estado, float preparacion, bool tieneFalla)
    {
        // Fitito 600 at 1800 is worth 810 at estado 0. At estado 1 with full preparation it is
        // worth 2340, or 1404 with a fault.
        float porEstado = Mathf.Lerp(0.45f, 1f, estado);
        float porPrepa = 1f + BonoPreparacionMaximo * preparacion;
        float porFalla = tieneFalla ? 1f - CastigoFalla : 1f;
        return Mathf.RoundToInt(modelo.precioBase * porEstado * porPrepa * porFalla);
    }

    public static int PrecioSubasta(ModeloAuto modelo, float estado, float descuento)
    {
        float porEstado = Mathf.Lerp(0.45f, 1f, estado);
        // Uses Unity's shared random state, so a fixed seed repeats these prices. For example,
        // 12000 base at estado 1, with 0.8 drawn and descuento 0.1, gives 8640.
        float aleatorio = UnityEngine.Random.Range(0.72f, 0.92f);
        return Mathf.RoundToInt(modelo.precioBase * porEstado * aleatorio * (1f - descuento));
    }

    public static int NivelPorGanancia(long gananciaTotal)
    {
        int nivel = 0;
        // Thresholds must be ascending, and the result is the highest level reached: 150_000 gives
        // 2. Negative totals give 0.
        for (int i = 0; i < UmbralNivel.Length; i++)
            if (gananciaTotal >= UmbralNivel[i]) nivel = i;
        return nivel;
    }

    public static string Plata(long cantidad)
    {
        bool negativo = cantidad < 0;
        // Math.Abs throws OverflowException for long.MinValue.
        string digitos = Math.Abs(cantidad).ToString();
        var resultado = new StringBuilder();
        for (int i = 0; i < digitos.Length; i++)
        {
            // A dot goes before each group of three digits counted from the right. 1234567 gives
            // "$1.234.567" and -5000 gives "-$5.000".
            if (i > 0 && (digitos.Length - i) % 3 == 0)
                resultado.Append('.');
            resultado.Append(digitos[i]);
        }
        return (negativo ? "-$" : "$") + resultado;
    }
}
