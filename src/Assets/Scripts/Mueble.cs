using UnityEngine;

/// <summary>Marca un objeto fijo del salón (escritorio, silla, planta) que el jugador no puede atravesar.</summary>
public class Mueble : MonoBehaviour { }
