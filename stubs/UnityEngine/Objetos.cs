// Stand-in simple del motor Unity (no es Unity): objetos, componentes, Transform, tiempo y
// aplicación, escritos a partir de cómo los llaman los scripts de src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        public string name;
        internal bool destruido;

        /// <summary>Se hace efectivo al final del cuadro.</summary>
        public static void Destroy(Object objeto)
        {
            if (Vivo(objeto)) Motor.PedirDestruccion(objeto);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode orden) where T : Component => Motor.Vivos<T>().ToArray();

        internal static bool Vivo(Object o) => !(o is null) && !o.destruido;

        // Como en Unity: un objeto destruido es igual a null.
        public static bool operator ==(Object a, Object b)
        {
            bool va = Vivo(a), vb = Vivo(b);
            return va && vb ? ReferenceEquals(a, b) : va == vb;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Vivo(o);
        public override bool Equals(object otro) => ReferenceEquals(this, otro) || otro is null && !Vivo(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Sumar(transform);
            Motor.Registrar(this);
        }

        /// <summary>Awake corre en el acto; Start, al principio del cuadro que viene.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T componente = new T();
            Sumar(componente);
            Motor.Registrar(componente);
            return componente;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in componentes)
                if (c is T buscado && Vivo(c)) return buscado;
            return null;
        }

        void Sumar(Component c)
        {
            c.gameObject = this;
            c.name = name;
            componentes.Add(c);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component
        {
            T propio = GetComponent<T>();
            if (propio != null) return propio;
            foreach (Transform hijo in transform.hijos)
            {
                T encontrado = hijo.GetComponentInChildren<T>();
                if (encontrado != null) return encontrado;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        internal Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        Quaternion localRotation = Quaternion.identity;

        /// <summary>La escala sumada de los padres y la propia.</summary>
        internal Vector3 EscalaMundo => padre == null ? localScale : Vector3.Escalar(padre.EscalaMundo, localScale);

        public Vector3 position
        {
            get => padre == null ? localPosition : padre.position + padre.rotation * Vector3.Escalar(padre.EscalaMundo, localPosition);
            set
            {
                if (padre == null) { localPosition = value; return; }
                Vector3 v = Quaternion.Inversa(padre.rotation) * (value - padre.position), e = padre.EscalaMundo;
                localPosition = new Vector3(v.x / e.x, v.y / e.y, e.z == 0f ? v.z : v.z / e.z);
            }
        }

        public Quaternion rotation
        {
            get => padre == null ? localRotation : Quaternion.Multiplicar(padre.rotation, localRotation);
            set => localRotation = padre == null ? value : Quaternion.Multiplicar(Quaternion.Inversa(padre.rotation), value);
        }

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        /// <summary>
        /// With worldPositionStays true this stub restores only world position and rotation and
        /// leaves localScale untouched, whereas Unity also changes the local scale so the world
        /// scale stays the same.
        /// </summary>
        public void SetParent(Transform nuevo, bool worldPositionStays)
        {
            Vector3 posicion = position;
            Quaternion giro = rotation;
            if (padre != null) padre.hijos.Remove(this);
            padre = nuevo;
            if (nuevo != null) nuevo.hijos.Add(this);
            if (!worldPositionStays) return;
            position = posicion;
            rotation = giro;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool empezado;
    }

    /// <summary>
    /// StartCoroutine here returns nothing, while Unity's returns a Coroutine that can be yielded
    /// on or stopped by itself.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Corre hasta el primer yield en el acto; sigue en los cuadros que vienen.</summary>
        public void StartCoroutine(IEnumerator rutina) => Motor.EmpezarCorrutina(this, rutina);

        public void StopAllCoroutines() => Motor.PararCorrutinas(this);
    }

    public class WaitForSeconds
    {
        internal readonly float segundos;

        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static int captureFramerate;

        /// <summary>Lo que dura un cuadro sin escalar: 1/60 s, o 1/captureFramerate si está puesto.</summary>
        internal static float Paso => captureFramerate > 0 ? 1f / captureFramerate : 1f / 60f;

        /// <summary>
        /// Unity's deltaTime is the measured length of the last frame; here it is always Paso times
        /// timeScale, e.g. 1/60 × 0.5 ≈ 0.0083 s.
        /// </summary>
        public static float deltaTime => Paso * timeScale;
        public static float time { get; internal set; }
    }

    public static class Application
    {
        /// <summary>Al final del cuadro llama OnApplicationQuit y el bucle se detiene.</summary>
        public static void Quit() => Motor.pedidoSalir = true;

        /// <summary>
        /// Unity derives this path from the company and product names; here it is
        /// Motor.CarpetaDatos when set, else a fixed folder under local application data, created
        /// on each read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string carpeta = Motor.CarpetaDatos ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "AgenciaDeVehiculos");
                Directory.CreateDirectory(carpeta);
                return carpeta;
            }
        }
    }
}
