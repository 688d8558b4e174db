using System;
using UnityEngine;

[Serializable]
public class DatosAuto
{
    public int modelo;            // índice en Catalogo.Modelos
    public int color;             // índice en Catalogo.ColoresAuto
    public float estado;          // 0 destruido .. 1 como nuevo
    public int kilometros;
    public float preparacion;     // 0 sin lavar/alistar .. 1 aprovechado al máximo
    /// <summary>
    /// Lowers ValorReal by Catalogo.CastigoFalla but never ValorAparente, so the two differ only
    /// for faulty cars.
    /// </summary>
    public bool tieneFalla;       // no se nota a simple vista
    public int precioCompra;      // lo que pagaste en la subasta

    /// <summary>
    /// An out-of-range index picks the first or last entry instead of throwing.
    /// </summary>
    public ModeloAuto Modelo => Catalogo.Modelos[Mathf.Clamp(modelo, 0, Catalogo.Modelos.Length - 1)];
    public Color Color => Catalogo.ColoresAuto[Mathf.Clamp(color, 0, Catalogo.ColoresAuto.Length - 1)];
    public string NombreColor => Catalogo.NombresColor[Mathf.Clamp(color, 0, Catalogo.NombresColor.Length - 1)];

    // Lo que vale hoy, en el mercado. Una falla escondida lo baja; una
    // preparación impecable lo sube.
    public int ValorReal => Catalogo.Valor(Modelo, estado, preparacion, tieneFalla);
    // Lo que parece valer a primera vista, sin haberlo mirado de cerca.
    public int ValorAparente => Catalogo.Valor(Modelo, estado, preparacion, false);

    public string Descripcion => $"{Modelo.nombre} {NombreColor}";
}
