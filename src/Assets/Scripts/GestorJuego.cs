/*
 * Plain data holders: floating texts and notices for display, plus serializable pieces (auction
 * offers, upgrade levels, placed cars) that nest inside one Guardado save record.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextoFlotante
{
    public string texto;
    public Vector3 posicion;
    public Color color;
    public float nacido;
    public bool grande;
}

/// <summary>
/// Unlike the classes below, TextoFlotante and Aviso carry no [Serializable] attribute and are not
/// referenced by Guardado.
/// </summary>
public class Aviso
{
    public string texto;
    public Color color;
    public float nacido;
}

// Las piezas del guardado tienen que ser [Serializable] para que JsonUtility puede serializarlas.
[System.Serializable]
public class OfertaSubasta
{
    public DatosAuto auto;
    public int precio;
    public bool esGanga;
}

[System.Serializable]
public class NivelMejora
{
    public string id;
    public int nivel;
}

[System.Serializable]
public class AutoGuardado
{
    public DatosAuto datos;
    public int lugar;
}

[System.Serializable]
public class Guardado
{
    public long plata;
    public float reputacion;
    public long totalVentas;
    public int autosVendidos;
    public int semana;
    public float tiempoSemana;
    public int semanasEnRojo;
    public float progresoLlamado;
    public bool leyendaCelebrada;
    /// <summary>
    /// Both lists start empty rather than null, so a fresh Guardado can be filled or iterated
    /// straight away.
    /// </summary>
    public List<NivelMejora> mejoras = new List<NivelMejora>();
    public List<AutoGuardado> autos = new List<AutoGuardado>();
}
