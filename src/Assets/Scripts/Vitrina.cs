using System.Collections;
using UnityEngine;

/// <summary>
/// El salón se ve solo: hay movimiento y pasan cosas incluso con el jugador quieto.
/// La cámara se pasea despacio, un cliente de vez en cuando se acerca a ver un auto y
/// a veces lo compra o, si no, se va. Y el vendedor camina solo hasta algún auto.
/// Todo es a propósito: así no da la sensación de un fondo quieto.
/// </summary>
public class Vitrina : MonoBehaviour
{
    // 8 autos, con padrón y color a mano para que se vean variados.
    private static readonly (int padron, int color)[] Vidriera =
    {
        (11, 6),
        (9, 3),
        (10, 0),
        (8, 1),
        (7, 2),
        (5, 4),
        (3, 5),
        (6, 7),
    };

    private float tiempo;
    private float esperaCliente = 1.5f;
    private float esperaJugador = 3f;

    private Juego J => Juego.Instancia;

    private void Start()
    {
        J.FijarNivelMejora("salon", 5);

        for (int i = 0; i < Vidriera.Length; i++)
            J.PonerAutoEn(AutoDeVidriera(i), i);

        J.jugador.transform.position = new Vector3(-6.4f, -4.4f, 0);
    }

    private DatosAuto AutoDeVidriera(int i)
    {
        // The modulo lets any index map into the eight entries; for example, 9 gives entry 1.
        var (padron, color) = Vidriera[i % Vidriera.Length];
        return new DatosAuto
        {
            modelo = padron,
            color = color,
            estado = Random.Range(.85f, 1f),
            kilometros = Random.Range(0, 30000),
            preparacion = 1,
            tieneFalla = false,
            precioCompra = 0,
        };
    }

    private void Update()
    {
        tiempo += Time.deltaTime;

        MoverCamara();

        esperaCliente -= Time.deltaTime;
        if (esperaCliente <= 0)
        {
            // The timer restarts before the attempt, so a full room or no free car just waits 3.5
            // to 6 s more.
            esperaCliente = Random.Range(3.5f, 6f);
            TraerAlguien();
        }

        // El vendedor camina solo hasta algún auto.
        esperaJugador -= Time.deltaTime;
        if (esperaJugador <= 0)
        {
            esperaJugador = Random.Range(5f, 9f);
            // The integer Random.Range excludes the top value. An empty spot skips this turn.
            int lugar = Random.Range(0, Catalogo.LugaresMaximos);
            var auto = J.autosEnLugar[lugar];
            if (auto != null)
                J.jugador.IrHacia(auto.transform.position + new Vector3(0, -1.3f, 0));
        }
    }

    /// <summary>
    /// Pasea la cámara despacio sobre el salón, acercándose y alejándose un poco.
    /// </summary>
    private void MoverCamara()
    {
        if (J.camara == null) return;

        // x swings between -2.7 and 5.7, y between -0.1 and 1.7, and size between 5.9 and 6.9.
        // Different speeds keep the path from repeating soon.
        float x = 1.5f + Mathf.Sin(tiempo * .12f) * 4.2f;
        float y = .8f + Mathf.Sin(tiempo * .09f + 1.3f) * .9f;
        float tamano = 6.4f + Mathf.Sin(tiempo * .07f) * .5f;

        J.camara.transform.position = new Vector3(x, y, -10);
        J.camara.orthographicSize = tamano;
    }

    // ----------------------- el cliente que mira y se va -----------------------

    private void TraerAlguien()
    {
        // This counts every client in the room, not only the ones sent from here.
        if (J.clientes.Count >= 4) return;

        // Arranca en un lugar al azar y toma el primer auto sin interesado
        int elegido = Random.Range(0, Catalogo.LugaresMaximos);
        // The walk wraps around and visits each spot once. If none qualify, nobody comes.
        for (int n = 0; n < Catalogo.LugaresMaximos; n++)
        {
            var auto = J.autosEnLugar[(elegido + n) % Catalogo.LugaresMaximos];
            if (auto == null || auto.interesado != null) continue;

            var c = J.TraerClientePara(auto, J.salon.Puerta);
            c.velocidad = 3.2f;
            StartCoroutine(Mirar(c));
            return;
        }
    }

    private IEnumerator Mirar(Cliente cliente)
    {
        // Primero llega y se queda mirando el auto
        while (cliente != null && !cliente.EstaEsperando) yield return null;
        // Unity's null check also catches a client destroyed while walking.
        if (cliente == null) yield break;

        yield return new WaitForSeconds(Random.Range(3f, 6f));
        // Both checks run again because the wait can outlive the client or the car.
        if (cliente == null || cliente.autoDeseado == null) yield break;

        var auto = cliente.autoDeseado;

        if (Random.value < .5f)
        {
            // Le gustó y lo compró: se muestra la plata, se saca el auto
            // y al rato se repone otro. Así la escena sigue viva.
            int lugar = auto.lugar;
            int monto = auto.datos.ValorAparente;
            J.Flotante("+" + Catalogo.Plata(monto),
                auto.transform.position + Vector3.up * .4f, Juego.ColorOro);

            cliente.autoDeseado = null;
            Destroy(auto.gameObject);
            J.autosEnLugar[lugar] = null;

            cliente.Irse();

            yield return new WaitForSeconds(2f);
            // The spot is refilled only if nothing filled it during the two seconds.
            if (J.autosEnLugar[lugar] == null)
                J.PonerAutoEn(AutoDeVidriera(Random.Range(0, Vidriera.Length)), lugar);
        }
        else
        {
            cliente.Irse();
        }
    }
}
