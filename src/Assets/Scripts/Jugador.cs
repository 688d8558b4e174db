using UnityEngine;

/// <summary>
/// El jugador: camina con las flechas o hasta un destino elegido, y al llegar ejecuta la acción pendiente.
/// No usa un cuerpo físico; antes de cada paso mira si en ese punto choca con un auto o un mueble.
/// </summary>
public class Jugador : MonoBehaviour
{
    public Rect limites; // se le pasa en coordenadas de mundo

    /// <summary>
    /// Used both for the collision circle and as the margin kept from the edges of limites, so the
    /// whole body stays inside.
    /// </summary>
    const float Radio = 0.32f;

    public float alcance = 2.3f; // qué tan lejos llegan las manos para tocar
    public float velocidad = 4.2f;

    // Intención de moverse: a dónde le dijiste que fuera y qué hace al llegar.
    Vector3? destino;
    System.Action alLlegar;
    Vector3 puntoObjetivo;

    public void Configurar()
    {
        AnimadorPersona anim = gameObject.AddComponent<AnimadorPersona>();
        anim.Configurar(Sprites.Gente(new Sprites.Aspecto
        {
            ropa = new Color(0.14f, 0.16f, 0.24f), piel = new Color(0.92f, 0.76f, 0.6f),
            pelo = new Color(0.2f, 0.13f, 0.08f), peinado = Sprites.Peinado.Corto, traje = true,
        }), Juego.CapaGente);
    }

    public bool EstaCercaDe(Vector3 punto)
    {
        return Vector2.Distance(transform.position, punto) <= alcance;
    }

    /// <summary>Camina hasta el punto y recién ahí ejecuta la acción.</summary>
    public void IrHacia(Vector3 punto, System.Action accion = null)
    {
        // Already within reach: the action runs at once and any earlier walk is cancelled, so no
        // stale alLlegar survives.
        if (EstaCercaDe(punto))
        {
            destino = null;
            alLlegar = null;
            accion?.Invoke();
            return;
        }
        destino = punto;
        puntoObjetivo = punto;
        alLlegar = accion;
    }

    /// <summary>Corta el camino en el acto.</summary>
    public void Detener()
    {
        destino = null;
        alLlegar = null;
    }

    void Update()
    {
        Vector2 control = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        Vector2 dir;
        // A squared length of 0.01 means an input length of 0.1, so tiny stick noise does not
        // cancel a walk to a destination.
        if (control.sqrMagnitude > 0.01f)
        {
            Detener(); // tomar el mando anula el destino
            dir = control.normalized;
        }
        else if (destino != null)
        {
            // Llegó: cumple la acción pendiente.
            if (EstaCercaDe(puntoObjetivo))
            {
                // Copied before Detener clears alLlegar. Because Detener runs first, the action
                // may call IrHacia again and its new destination is kept.
                System.Action accion = alLlegar;
                Detener();
                accion?.Invoke();
                return;
            }
            // The cast to Vector2 drops z, so a depth difference never tilts or shrinks the
            // walking direction.
            dir = ((Vector2)(destino.Value - transform.position)).normalized;
        }
        else return;

        Vector2 paso = dir * velocidad * Time.deltaTime;
        Mover(paso);

        // Mira para donde camina.
        float angulo = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angulo);
    }

    void Mover(Vector2 paso)
    {
        Vector3 p = transform.position;

        // Eje por eje: primero intenta horizontal, después vertical. Así se desliza pegado a la pared en vez de clavarse.
        Vector3 prueba = p + new Vector3(paso.x, 0f, 0f);
        if (EstaLibre(prueba)) p = prueba;
        prueba = p + new Vector3(0f, paso.y, 0f);
        if (EstaLibre(prueba)) p = prueba;

        // Clamping runs after the collision test. With limites starting at x = -12, x never goes
        // below -11.68.
        p.x = Mathf.Clamp(p.x, limites.xMin + Radio, limites.xMax - Radio);
        p.y = Mathf.Clamp(p.y, limites.yMin + Radio, limites.yMax - Radio);
        transform.position = p;
    }

    /// <summary>
    /// ¿Choca con un auto o con un mueble en ese punto?
    /// </summary>
    bool EstaLibre(Vector3 punto)
    {
        Collider2D[] cerca = Physics2D.OverlapCircleAll(punto, Radio);
        foreach (Collider2D c in cerca)
        {
            // Only colliders with Auto or Mueble block. Any other collider, such as the telephone,
            // can be walked through.
            if (c.GetComponent<Auto>() != null || c.GetComponent<Mueble>() != null)
                return false;
        }
        return true;
    }
}
