/// <summary>
/// Declares three enums whose members have explicit consecutive integer values starting at zero, so
/// each name keeps a fixed number.
/// </summary>
public enum Carroceria
{
    Compacto = 0,
    Sedan = 1,
    Pickup = 2,
    Furgon = 3,
    Suv = 4,
    Deportivo = 5,
}

public enum Humor
{
    Tranquilo = 0,
    Dudando = 1,
    AlLimite = 2,
    Enojado = 3,
}

public enum TipoMejora
{
    Click = 0,
    Empleado = 1,
    Negocio = 2,
}
