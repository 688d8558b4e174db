// Stand-in simple del motor Unity (no es Unity): la escena y el bucle de cuadros. Es la parte que
// en Unity no se ve; acá la manejan el reproductor (stubs/Reproductor) y las pruebas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Lo que GUI dejó dibujado en el último cuadro: un Label, un Button o un Box.</summary>
    public class Dibujado
    {
        public string tipo;
        public string texto;
        public Rect rect;     // en píxeles de pantalla, con el origen arriba a la izquierda
    }

    /// <summary>
    /// La escena y el bucle de cuadros: arma una escena nueva, corre cuadros, recibe la entrada
    /// (ratón, teclas, flechas, rueda) y guarda lo que se dibujó.
    /// </summary>
    public static class Motor
    {
        class Corrutina
        {
            public MonoBehaviour dueno;
            public readonly Stack<IEnumerator> pila = new Stack<IEnumerator>();
            public float hasta;
            public int desdeCuadro;
        }

        static readonly List<GameObject> objetos = new List<GameObject>();
        static readonly List<Behaviour> comportamientos = new List<Behaviour>();
        static readonly List<Corrutina> corrutinas = new List<Corrutina>();
        static readonly List<Object> porDestruir = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();

        internal static bool pedidoSalir;
        internal static int cuadro;

        // La entrada de este cuadro.
        internal static Vector2 raton;                 // píxeles de pantalla, origen arriba a la izquierda
        internal static bool clicAhora;
        internal static readonly HashSet<KeyCode> teclasAhora = new HashSet<KeyCode>();
        internal static float ejeH, ejeV;
        internal static int rueda;

        internal static readonly List<Dibujado> dibujados = new List<Dibujado>();

        /// <summary>Carpeta de Application.persistentDataPath; null es la del usuario.</summary>
        public static string CarpetaDatos;

        /// <summary>Las excepciones que tiraron los scripts (también van a stderr).</summary>
        public static readonly List<Exception> Excepciones = new List<Exception>();

        /// <summary>El juego pidió salir y ya se llamó OnApplicationQuit.</summary>
        public static bool Terminado { get; private set; }

        /// <summary>Lo que se dibujó con GUI en el último cuadro.</summary>
        public static IReadOnlyList<Dibujado> Dibujados => dibujados;

        /// <summary>Escena vacía: borra todo objeto, el tiempo, la entrada y lo dibujado, y vuelve a leer PlayerPrefs.</summary>
        public static void Reiniciar()
        {
            foreach (GameObject go in objetos.ToList()) Borrar(go);
            objetos.Clear();
            comportamientos.Clear();
            corrutinas.Clear();
            porDestruir.Clear();
            Excepciones.Clear();
            dibujados.Clear();
            teclasAhora.Clear();
            pedidoSalir = Terminado = clicAhora = false;
            ejeH = ejeV = 0f;
            rueda = cuadro = 0;
            raton = Vector2.zero;
            Time.time = 0f;
            Time.timeScale = 1f;
            Time.captureFramerate = 0;
            RenderTexture.active = null;
            Pantalla.Reiniciar();
            PlayerPrefs.Releer();
        }

        /// <summary>El tamaño de la pantalla (como -screen-width y -screen-height).</summary>
        public static void TamanoPantalla(int ancho, int alto)
        {
            Screen.width = ancho;
            Screen.height = alto;
        }

        /// <summary>Un cuadro: Start, Update, corrutinas, LateUpdate, OnGUI, captura, Destroy y el tiempo.</summary>
        public static void Cuadro()
        {
            if (Terminado) return;
            Empezar();
            foreach (Behaviour b in Activos()) Llamar(b, "Update");
            CorrerCorrutinas();
            foreach (Behaviour b in Activos()) Llamar(b, "LateUpdate");
            GUI.EmpezarCuadro();
            foreach (Behaviour b in Activos())
            {
                GUI.AntesDeLlamar();
                Llamar(b, "OnGUI");
            }
            Pantalla.CapturarPendiente();
            DestruirPendientes();
            Time.time += Time.deltaTime;
            cuadro++;
            rueda = 0;
            if (pedidoSalir) Salir();
        }

        /// <summary>Deja correr tantos segundos de juego como entran en cuadros (a escala 1).</summary>
        public static void Esperar(float segundos)
        {
            int cuadros = Mathf.RoundToInt(segundos / Time.Paso);
            for (int i = 0; i < cuadros && !Terminado; i++) Cuadro();
        }

        /// <summary>Lleva el ratón al píxel (x, y) desde arriba a la izquierda por un cuadro y aprieta en el siguiente.</summary>
        public static void Clic(float x, float y)
        {
            raton = new Vector2(x, y);
            Cuadro();
            clicAhora = true;
            Cuadro();
            clicAhora = false;
        }

        /// <summary>Aprieta una tecla durante un cuadro.</summary>
        public static void Tecla(KeyCode tecla)
        {
            teclasAhora.Add(tecla);
            Cuadro();
            teclasAhora.Clear();
        }

        /// <summary>Mantiene las flechas (-1, 0 o 1) hasta nuevo aviso.</summary>
        public static void Ejes(float horizontal, float vertical)
        {
            ejeH = horizontal;
            ejeV = vertical;
        }

        /// <summary>Gira la rueda donde está el ratón (positivo baja) y corre un cuadro.</summary>
        public static void Rueda(int pasos)
        {
            rueda = pasos;
            Cuadro();
        }

        /// <summary>Como cerrar la ventana: OnApplicationQuit en cada comportamiento vivo y fin.</summary>
        public static void Salir()
        {
            if (Terminado) return;
            Terminado = true;
            foreach (Behaviour b in comportamientos.Where(Object.Vivo).ToList()) Llamar(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Dónde cae en la pantalla (en píxeles desde arriba a la izquierda) cada objeto con colisionador
        /// y cada objeto suelto, sin padre, con un sprite.
        /// </summary>
        public static List<(string nombre, Rect rect)> Objetos()
        {
            var lista = new List<(string, Rect)>();
            foreach (GameObject go in objetos.Where(Object.Vivo))
            {
                Collider2D colisionador = go.GetComponent<Collider2D>();
                SpriteRenderer dibujo = go.GetComponent<SpriteRenderer>();
                if (colisionador != null) lista.Add((go.name, APantalla(colisionador.Limites())));
                else if (dibujo != null && dibujo.sprite != null && go.transform.padre == null)
                {
                    Sprite s = dibujo.sprite;
                    Vector3 p = go.transform.position, e = go.transform.EscalaMundo;
                    float ancho = s.textureRect.width / s.pixelesPorUnidad * Mathf.Abs(e.x), alto = s.textureRect.height / s.pixelesPorUnidad * Mathf.Abs(e.y);
                    lista.Add((go.name, APantalla(new Rect(p.x - s.pivote.x * ancho, p.y - s.pivote.y * alto, ancho, alto))));
                }
            }
            return lista;
        }

        static Rect APantalla(Rect mundo)
        {
            Camera camara = Camera.main;
            if (camara == null) return mundo;
            Vector3 a = camara.WorldToScreenPoint(new Vector3(mundo.xMin, mundo.yMax, 0f));
            Vector3 b = camara.WorldToScreenPoint(new Vector3(mundo.xMax, mundo.yMin, 0f));
            return new Rect(a.x, Screen.height - a.y, b.x - a.x, a.y - b.y);
        }

        // ------------------------------------------------------------------ registro

        internal static void Registrar(GameObject go) => objetos.Add(go);

        internal static void Registrar(Component c)
        {
            if (!(c is Behaviour b)) return;
            comportamientos.Add(b);
            Llamar(b, "Awake");
        }

        internal static IEnumerable<T> Vivos<T>() where T : Component =>
            objetos.Where(Object.Vivo).SelectMany(go => go.componentes).OfType<T>().Where(c => Object.Vivo(c));

        static List<Behaviour> Activos() =>
            comportamientos.Where(b => b.empezado && b.enabled && Object.Vivo(b)).ToList();

        static void Empezar()
        {
            List<Behaviour> nuevos;
            while ((nuevos = comportamientos.Where(b => !b.empezado && b.enabled && Object.Vivo(b)).ToList()).Count > 0)
                foreach (Behaviour b in nuevos)
                {
                    b.empezado = true;
                    Llamar(b, "Start");
                }
        }

        static void Llamar(Behaviour b, string nombre)
        {
            Type tipo = b.GetType();
            if (!metodos.TryGetValue((tipo, nombre), out MethodInfo metodo))
            {
                for (Type t = tipo; t != null && metodo == null; t = t.BaseType)
                    metodo = t.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[(tipo, nombre)] = metodo;
            }
            if (metodo == null) return;
            try
            {
                metodo.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Anotar(e.InnerException ?? e);
            }
        }

        static void Anotar(Exception e)
        {
            Excepciones.Add(e);
            Console.Error.WriteLine(e);
        }

        // ------------------------------------------------------------------ destrucción

        internal static void PedirDestruccion(Object objeto)
        {
            if (!porDestruir.Contains(objeto)) porDestruir.Add(objeto);
        }

        static void DestruirPendientes()
        {
            List<Object> lista = porDestruir.ToList();
            porDestruir.Clear();
            foreach (Object o in lista)
            {
                if (o is GameObject go) Borrar(go);
                else if (o is Component c)
                {
                    c.destruido = true;
                    c.gameObject.componentes.Remove(c);
                    if (c is Behaviour b) comportamientos.Remove(b);
                }
                else o.destruido = true;
            }
        }

        static void Borrar(GameObject go)
        {
            if (go.destruido) return;
            go.destruido = true;
            foreach (Transform hijo in go.transform.hijos.ToList()) Borrar(hijo.gameObject);
            Transform padre = go.transform.padre;
            if (padre != null) padre.hijos.Remove(go.transform);
            foreach (Component c in go.componentes)
            {
                c.destruido = true;
                if (c is Behaviour b) comportamientos.Remove(b);
            }
            objetos.Remove(go);
        }

        // ------------------------------------------------------------------ corrutinas

        internal static void EmpezarCorrutina(MonoBehaviour dueno, IEnumerator rutina)
        {
            var c = new Corrutina { dueno = dueno };
            c.pila.Push(rutina);
            corrutinas.Add(c);
            Avanzar(c);
        }

        internal static void PararCorrutinas(MonoBehaviour dueno) => corrutinas.RemoveAll(c => c.dueno == dueno);

        static void CorrerCorrutinas()
        {
            foreach (Corrutina c in corrutinas.ToList())
            {
                if (!corrutinas.Contains(c)) continue;
                if (c.dueno == null || c.dueno.gameObject == null) { corrutinas.Remove(c); continue; }
                if (cuadro >= c.desdeCuadro && Time.time >= c.hasta) Avanzar(c);
            }
        }

        static void Avanzar(Corrutina c)
        {
            while (c.pila.Count > 0)
            {
                IEnumerator arriba = c.pila.Peek();
                bool sigue;
                try
                {
                    sigue = arriba.MoveNext();
                }
                catch (Exception e)
                {
                    Anotar(e);
                    break;
                }
                if (!sigue) { c.pila.Pop(); continue; }
                object pedido = arriba.Current;
                if (pedido is IEnumerator anidada) { c.pila.Push(anidada); continue; }
                c.desdeCuadro = cuadro + 1;
                c.hasta = pedido is WaitForSeconds espera ? Time.time + espera.segundos : 0f;
                return;
            }
            corrutinas.Remove(c);
        }
    }
}
