// Stand-in simple del motor Unity (no es Unity): colisionadores 2D sobre la posición y la escala de su
// objeto, y las consultas de superposición que usan los scripts.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        /// <summary>La caja que ocupa en el mundo.</summary>
        internal abstract Rect Limites();

        internal abstract bool Toca(Vector2 centro, float radio);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Rect Limites()
        {
            // Rotation is not applied here, unlike Unity, where a box collider turns with its
            // transform.
            Vector3 p = transform.position, e = transform.EscalaMundo;
            float ancho = size.x * Mathf.Abs(e.x), alto = size.y * Mathf.Abs(e.y);
            return new Rect(p.x - ancho / 2f, p.y - alto / 2f, ancho, alto);
        }

        internal override bool Toca(Vector2 centro, float radio)
        {
            Rect r = Limites();
            float dx = centro.x - Mathf.Clamp(centro.x, r.xMin, r.xMax), dy = centro.y - Mathf.Clamp(centro.y, r.yMin, r.yMax);
            return dx * dx + dy * dy <= radio * radio;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        float RadioMundo => radius * Mathf.Max(Mathf.Abs(transform.EscalaMundo.x), Mathf.Abs(transform.EscalaMundo.y));

        internal override Rect Limites()
        {
            Vector3 p = transform.position;
            float r = RadioMundo;
            return new Rect(p.x - r, p.y - r, 2f * r, 2f * r);
        }

        internal override bool Toca(Vector2 centro, float radio) =>
            Vector2.Distance(transform.position, centro) <= RadioMundo + radio;
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapCircleAll(point, 0f);

        /// <summary>
        /// Layer masks are not checked here, unlike Unity, whose default mask leaves out the Ignore
        /// Raycast layer.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Motor.Vivos<Collider2D>().Where(c => c.enabled && c.Toca(point, radius)).ToArray();
    }
}
