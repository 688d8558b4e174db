/*
 * Unity component for one car on the lot. It holds the car's DatosAuto and place index and draws
 * it with a body sprite, an offset shadow child and a white highlight child. Configurar must run
 * first to create the renderers and collider, and Update does nothing until then. Preparar raises
 * the car's preparation and starts a short scale pulse. Update then shrinks the pulse and fades
 * the highlight in and out while the car is fully prepared.
 */
using UnityEngine;

public class Auto : MonoBehaviour
{
    public DatosAuto datos;
    public int lugar;
    public Cliente interesado;

    SpriteRenderer cuerpo;
    SpriteRenderer brillo;
    /// <summary>
    /// Set to 1 by Preparar and reduced to 0 in Update. It drives a brief scale bump.
    /// </summary>
    float pulso;

    /// <summary>
    /// The 0.999 threshold absorbs float rounding, since Preparar caps preparacion at exactly 1.
    /// </summary>
    public bool EstaImpecable => datos.preparacion >= 0.999f;

    public void Configurar(DatosAuto nuevos, int nuevoLugar)
    {
        datos = nuevos;
        lugar = nuevoLugar;
        cuerpo = gameObject.AddComponent<SpriteRenderer>();
        cuerpo.sprite = Sprites.Auto(datos.Modelo.carroceria, datos.Color);
        // Sorting orders stack the shadow (9) under the body (15) and the highlight (16) over it.
        cuerpo.sortingOrder = 15;

        // La sombra va en un hijo, un poco corrida hacia abajo.
        var sombraObjeto = new GameObject("Sombra");
        sombraObjeto.transform.SetParent(transform, false);
        sombraObjeto.transform.localPosition = new Vector3(0.07f, -0.12f, 0f);
        var sombra = sombraObjeto.AddComponent<SpriteRenderer>();
        sombra.sprite = Sprites.SombraAuto(datos.Modelo.carroceria);
        sombra.sortingOrder = 9;

        var caja = gameObject.AddComponent<BoxCollider2D>();
        caja.size = new Vector2(2.1f, 1.1f);

        var destello = new GameObject("Brillo");
        destello.transform.SetParent(transform, false);
        brillo = destello.AddComponent<SpriteRenderer>();
        brillo.sprite = Sprites.Auto(datos.Modelo.carroceria, Color.white);
        brillo.sortingOrder = 16;
        // The highlight starts fully transparent, and Update controls its alpha.
        brillo.color = new Color(1, 1, 1, 0);
    }

    // Devuelve cuánto subió su valor en el mercado: lo justo para mostrarlo.
    public int Preparar(float cantidad)
    {
        if (EstaImpecable || cantidad <= 0f)
            return 0;
        // ValorAparente ignores hidden faults, so the returned gain is what the player sees.
        // Example: base 1800, estado 1, preparacion 0 → 0.5 gives 1800·1.15 = 2070, a gain of 270.
        int valorAntes = datos.ValorAparente;
        datos.preparacion = Mathf.Min(1f, datos.preparacion + cantidad);
        int valorDespues = datos.ValorAparente;
        pulso = 1f;
        return valorDespues - valorAntes;
    }

    void Update()
    {
        if (cuerpo == null)
            return;
        // Falls 6 per second, so a pulse fades in about 0.17 s, with the scale peaking at 1.06.
        pulso = Mathf.MoveTowards(pulso, 0f, Time.deltaTime * 6f);
        float escala = 1f + pulso * 0.06f;
        transform.localScale = new Vector3(escala, escala, 1f);
        if (EstaImpecable)
        {
            // Un destello suave que aparece y se apaga una y otra vez.
            float brillar = Mathf.PingPong(Time.time * 0.8f + lugar * 0.37f, 1f);
            brillo.color = new Color(1f, 1f, 1f, brillar * brillar * 0.35f);
        }
        else
        {
            brillo.color = new Color(1f, 1f, 1f, 0f);
        }
    }
}
