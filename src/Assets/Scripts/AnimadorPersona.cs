using UnityEngine;

/// <summary>
/// Anima una persona del mundo por orientación + cambio de sprite entre cuadros (sin girar el
/// dibujo). Al pararse conserva un instante el cuadro del paso en curso antes de quedar quieta.
/// Punto único de cableado: el método Configurar de abajo.
/// </summary>
public class AnimadorPersona : MonoBehaviour
{
    /// <summary>
    /// Distance walked per foot change. With the four-phase cycle below, a full stride covers 4 ×
    /// 0.18 = 0.72 units.
    /// </summary>
    const float LargoDePaso = 0.18f;

    Sprite[] cuadros;
    SpriteRenderer cuerpo;
    Transform sombra;
    Vector3 anterior;
    float recorrido;
    float quieto;
    Sprites.Mirada mirada = Sprites.Mirada.Abajo;
    bool izquierda;

    /// <summary>Llamar al crear la persona con sus cuadros en ternas por mirada.</summary>
    public void Configurar(Sprite[] nuevosCuadros, int orden)
    {
        cuadros = nuevosCuadros;
        cuerpo = GetComponent<SpriteRenderer>();
        if (cuerpo == null)
        {
            cuerpo = gameObject.AddComponent<SpriteRenderer>();
        }
        // Needs at least one frame. Index 0 is the first frame of the first triplet; Actualizar
        // expects three frames for each Mirada value, in enum order.
        cuerpo.sprite = cuadros[0];
        cuerpo.sortingOrder = orden;

        var sombraObjeto = new GameObject("Sombra");
        sombraObjeto.transform.SetParent(transform, false);
        var render = sombraObjeto.AddComponent<SpriteRenderer>();
        render.sprite = Sprites.SombraPersona();
        // One below the body's order, so the shadow always sorts beneath its own person.
        render.sortingOrder = orden - 1;
        sombra = sombraObjeto.transform;

        // Seeding anterior with the current position keeps the first Actualizar from seeing a jump
        // and counting it as a step.
        anterior = transform.position;
        Acomodar();
    }

    void LateUpdate()
    {
        Actualizar();
    }

    /// <summary>Actualiza en el acto a todas las personas animadas, para que nadie se quede
    /// torcido entre un cuadro y el siguiente.</summary>
    public static void AcomodarTodas()
    {
        // Searches the whole scene on every call. Meant for occasional use right after people were
        // moved or turned, so nobody stays rotated until their own LateUpdate.
        foreach (var animador in FindObjectsByType<AnimadorPersona>(FindObjectsSortMode.None))
        {
            animador.Actualizar();
        }
    }

    void Actualizar()
    {
        if (cuadros == null)
        {
            return;
        }

        Vector3 actual = transform.position;
        Vector2 paso = actual - anterior;
        anterior = actual;
        // Movement under 0.0005 units this frame (the threshold is that value squared) counts as
        // standing still.
        bool camina = paso.sqrMagnitude > 2.5000003e-7f;

        Vector2 frente = Vector2.zero;
        if (camina)
        {
            frente = paso;
        }
        else if (transform.rotation != Quaternion.identity)
        {
            frente = transform.right;
        }
        if (frente.sqrMagnitude > 0f)
        {
            ElegirMirada(frente);
        }
        transform.rotation = Quaternion.identity;

        int paso4 = 0;
        if (camina)
        {
            quieto = 0f;
            recorrido += paso.magnitude;
            int ciclo = Mathf.FloorToInt(recorrido / LargoDePaso) % 4;
            // Cycle 0→frame 1, 1→0, 2→2, 3→0: the two step frames with the neutral one between
            // them. E.g. recorrido 0.40 → floor(2.22) = 2 → frame 2.
            paso4 = ciclo == 2 ? 2 : (ciclo == 0 ? 1 : 0);
        }
        else
        {
            quieto += Time.deltaTime;
            // For the first 0.1 s of stillness the foot it had is kept. After that frame 0 is used
            // and recorrido resets, so the next walk starts the cycle from phase 0.
            if (quieto <= 0.1f)
            {
                paso4 = PasoActual();
            }
            else
            {
                recorrido = 0f;
            }
        }

        // Assumes cuadros holds one triplet per Mirada, in enum order. Fewer frames would throw
        // here.
        cuerpo.sprite = cuadros[(int)mirada * 3 + paso4];
        // Only the side view is mirrored; facing left reuses the right-facing frames.
        cuerpo.flipX = mirada == Sprites.Mirada.Costado && izquierda;
        Acomodar();
    }

    int PasoActual()
    {
        // Posición del cuadro actual dentro de su terna; así, al pararse, se queda con el pie
        // que tenía.
        for (int i = 0; i < cuadros.Length; i++)
        {
            if (cuadros[i] == cuerpo.sprite)
            {
                return i % 3;
            }
        }
        // A sprite not in cuadros falls back to the neutral frame.
        return 0;
    }

    void ElegirMirada(Vector2 hacia)
    {
        // Side view wins unless the vertical part exceeds the horizontal by 1.25×. (1, 1.2) gives
        // side; (1, 1.3) gives up/down because 1 < 1.04.
        if (Mathf.Abs(hacia.x) >= Mathf.Abs(hacia.y) * 0.8f)
        {
            mirada = Sprites.Mirada.Costado;
            izquierda = hacia.x < 0f;
        }
        else
        {
            mirada = hacia.y > 0f ? Sprites.Mirada.Arriba : Sprites.Mirada.Abajo;
        }
    }

    void Acomodar()
    {
        // The shadow is a child of a transform that can be rotated, so its position and rotation
        // are set in world space every time.
        sombra.position = transform.position + new Vector3(0.04f, -0.44f, 0f);
        sombra.rotation = Quaternion.identity;
    }
}
