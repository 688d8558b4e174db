using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// El salón de la agencia: piso, paredes, vidriera, puerta, los lugares para exhibir autos
/// y los muebles.
/// </summary>
public class Salon : MonoBehaviour
{
    public const float Ancho = 24f;
    public const float Alto = 14f;
    public const float AltoVidriera = 1.5f; // la vidriera de afuera no se puede atravesar

    // Zona por la que puede caminar el jugador, en coordenadas de mundo.
    public Rect Limites { get { return new Rect(-12f, -7f, Ancho, 12.5f); } }

    public Vector3 Puerta { get; private set; }
    public Vector3 Telefono { get; private set; }
    public readonly List<Vector3> lugares;
    public Vector3 InicioJugador { get { return new Vector3(0f, -4.2f, 0f); } }

    readonly List<GameObject> alfombras;

    public Salon()
    {
        // Back row first, then front row, each from left to right. MostrarLugares lights them in
        // this order.
        lugares = new List<Vector3> {
            new Vector3(-7.5f, 3.4f, 0f), new Vector3(-2.5f, 3.4f, 0f),
            new Vector3(2.5f, 3.4f, 0f), new Vector3(7.5f, 3.4f, 0f),
            new Vector3(-7.5f, -0.6f, 0f), new Vector3(-2.5f, -0.6f, 0f),
            new Vector3(2.5f, -0.6f, 0f), new Vector3(7.5f, -0.6f, 0f),
        };
        alfombras = new List<GameObject>();
    }

    public void Construir()
    {
        Crear("Vereda", new Vector3(0f, -0.3f, 0f), Sprites.Vereda(1152, 704), -10);

        // Los lugares de exhibición, pasados a píxeles del piso.
        Vector2[] focos = new Vector2[lugares.Count];
        for (int i = 0; i < lugares.Count; i++)
            focos[i] = new Vector2((lugares[i].x + Ancho / 2f) * Sprites.PixelesPorUnidad, (lugares[i].y + Alto / 2f) * Sprites.PixelesPorUnidad);
        Crear("Piso", Vector3.zero, Sprites.Piso((int)Ancho, (int)Alto, 2, focos), 0);

        Crear("Vidriera", new Vector3(0f, Alto / 2f - AltoVidriera / 2f, 0f),
            Sprites.Vidriera(768, 48), 2);
        // Walls sit half a unit outside the floor. The top wall is Ancho + 2 wide so it also
        // covers the corners.
        ConstruirPared(new Vector3(0f, Alto / 2f + 0.5f, 0f), new Vector2(Ancho + 2, 1f), Sprites.LadoSalon.Abajo);
        ConstruirPared(new Vector3(-(Ancho / 2f + 0.5f), 0f, 0f), new Vector2(1f, Alto), Sprites.LadoSalon.Derecha);
        ConstruirPared(new Vector3(Ancho / 2f + 0.5f, 0f, 0f), new Vector2(1f, Alto), Sprites.LadoSalon.Izquierda);

        // Puerta en la pared de abajo, centrada en x=8.5, con un tramo de pared a cada lado.
        float puertaX = 8.5f, ancho = 3f;
        // The left segment runs from -13 to 7, giving center -3 and width 20. The right one runs
        // from 10 to 13, giving center 11.5 and width 3.
        float mitadIzq = (-(Ancho / 2f + 1f) + (puertaX - ancho / 2f)) / 2f;
        float anchoIzq = (puertaX - ancho / 2f) - -(Ancho / 2f + 1f);
        ConstruirPared(new Vector3(mitadIzq, -(Alto / 2f + 0.5f), 0f), new Vector2(anchoIzq, 1f), Sprites.LadoSalon.Arriba);
        float mitadDer = (puertaX + ancho / 2f + Ancho / 2f + 1f) / 2f;
        float anchoDer = Ancho / 2f + 1f - (puertaX + ancho / 2f);
        ConstruirPared(new Vector3(mitadDer, -(Alto / 2f + 0.5f), 0f), new Vector2(anchoDer, 1f), Sprites.LadoSalon.Arriba);
        // At y = -7.8 it lies below Limites, so the player is clamped before reaching it.
        Puerta = new Vector3(puertaX, -(Alto / 2f + 0.8f), 0f);
        // La puerta se dibuja encima de la pared.
        Crear("Puerta", new Vector3(puertaX, -(Alto / 2f + 0.5f), 0f), Sprites.Puerta(), 4);
        Crear("Felpudo", new Vector3(puertaX, -(Alto / 2f - 0.45f), 0f), Sprites.Felpudo(), 1);

        for (int i = 0; i < lugares.Count; i++)
            alfombras.Add(Crear("Alfombra" + i, lugares[i], Sprites.Alfombra(), 1));

        // Escritorio y silla: donde el jugador recibe a los clientes y vende.
        GameObject escritorio = Crear("Escritorio", new Vector3(-8.2f, -4.8f, 0f), Sprites.Escritorio(), 5);
        // Both the collider and Mueble are needed, because EstaLibre only blocks on colliders that
        // carry Mueble or Auto.
        BoxCollider2D caja = escritorio.AddComponent<BoxCollider2D>();
        caja.size = new Vector2(2.5f, 1.4f);
        escritorio.AddComponent<Mueble>();
        GameObject silla = Crear("Silla", new Vector3(-7.6f, -5.85f, 0f), Sprites.Silla(), 4);
        silla.AddComponent<CircleCollider2D>().radius = 0.38f;
        silla.AddComponent<Mueble>();

        // El teléfono, sobre el escritorio.
        Telefono = new Vector3(-9.3f, -4.3f, 0f);
        GameObject telefono = Crear("Telefono", Telefono, SpriteTelefono(), 6);
        // It has a collider but no Mueble, so the player can walk over it.
        telefono.AddComponent<CircleCollider2D>().radius = 0.55f;
        telefono.AddComponent<TelefonoMarca>();

        // Zona de espera: un sillón con su mesita y la alfombra bajo ambos, centrados en -2.6.
        Crear("AlfombraEspera", new Vector3(-2.6f, -5.9f, 0f), Sprites.AlfombraEspera(), 1);
        GameObject sillon = Crear("Sillon", new Vector3(-2.6f, -6.4f, 0f), Sprites.Sillon(), 5);
        BoxCollider2D cajaSillon = sillon.AddComponent<BoxCollider2D>();
        cajaSillon.size = new Vector2(2.6f, 0.9f);
        sillon.AddComponent<Mueble>();
        GameObject mesa = Crear("MesaRatona", new Vector3(-2.6f, -5.15f, 0f), Sprites.MesaRatona(), 5);
        BoxCollider2D cajaMesa = mesa.AddComponent<BoxCollider2D>();
        cajaMesa.size = new Vector2(1.4f, 0.7f);
        mesa.AddComponent<Mueble>();

        // Dispenser de agua en un rincón, entre la puerta y la pared.
        GameObject dispenser = Crear("Dispenser", new Vector3(11.2f, -6.3f, 0f), Sprites.Dispenser(), 6);
        dispenser.AddComponent<CircleCollider2D>().radius = 0.38f;
        dispenser.AddComponent<Mueble>();

        // Plantas en los rincones.
        Vector3[] rincones = {
            new Vector3(-11f, 4.8f, 0f), new Vector3(11f, 4.8f, 0f),
            new Vector3(-11.1f, -6.2f, 0f), new Vector3(11f, -2.6f, 0f),
        };
        // Runs parallel to rincones and must have the same length.
        int[] tipos = { 0, 2, 1, 0 };
        for (int i = 0; i < rincones.Length; i++)
        {
            GameObject planta = Crear("Planta", rincones[i], Sprites.Planta(tipos[i]), 6);
            planta.AddComponent<CircleCollider2D>().radius = 0.45f;
            planta.AddComponent<Mueble>();
        }
    }

    /// <summary>
    /// A lot at index disponibles or beyond is shown at alpha 0.16. A value of 0 dims them all, and
    /// Count or more shows them all.
    /// </summary>
    public void MostrarLugares(int disponibles)
    {
        for (int i = 0; i < alfombras.Count; i++)
            alfombras[i].GetComponent<SpriteRenderer>().color =
                i < disponibles ? Color.white : new Color(1f, 1f, 1f, 0.16f);
    }

    void ConstruirPared(Vector3 centro, Vector2 medida, Sprites.LadoSalon ladoSalon)
    {
        // For example, the top wall is Ancho + 2 = 26 units wide, times PixelesPorUnidad.
        int ancho = Mathf.RoundToInt(medida.x * Sprites.PixelesPorUnidad), alto = Mathf.RoundToInt(medida.y * Sprites.PixelesPorUnidad);
        Crear("Pared", centro, Sprites.Pared(ancho, alto, ladoSalon), 3);
    }

    GameObject Crear(string nombre, Vector3 posicion, Sprite sprite, int orden)
    {
        GameObject obj = new GameObject(nombre);
        obj.transform.SetParent(transform, false);
        // Set after parenting, so the given coordinates are in world space.
        obj.transform.position = posicion;
        SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.sortingOrder = orden;
        return obj;
    }

    public static Sprite SpriteTelefono() { return Sprites.Telefono(); }
}
