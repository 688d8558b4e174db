// Stand-in simple del motor Unity (no es Unity): PlayerPrefs en un archivo, JsonUtility sobre
// System.Text.Json, Resources y el audio, que guarda su estado y no suena.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>Un archivo en Application.persistentDataPath: dura de una corrida a la otra.</summary>
    public static class PlayerPrefs
    {
        class Archivo
        {
            public Dictionary<string, int> enteros { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> textos { get; set; } = new Dictionary<string, string>();
        }

        static Archivo datos;

        static string Ruta => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Archivo Datos
        {
            get
            {
                if (datos != null) return datos;
                try
                {
                    datos = File.Exists(Ruta) ? JsonSerializer.Deserialize<Archivo>(File.ReadAllText(Ruta)) : null;
                }
                catch (JsonException) { datos = null; }
                return datos ??= new Archivo();
            }
        }

        /// <summary>La próxima lectura vuelve al archivo, como al abrir el juego de nuevo.</summary>
        internal static void Releer() => datos = null;

        public static bool HasKey(string key) => Datos.enteros.ContainsKey(key) || Datos.textos.ContainsKey(key);

        public static int GetInt(string key, int defaultValue) => Datos.enteros.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Datos.textos.Remove(key);
            Datos.enteros[key] = value;
        }

        public static string GetString(string key) => Datos.textos.TryGetValue(key, out string v) ? v : "";

        public static void SetString(string key, string value)
        {
            Datos.enteros.Remove(key);
            Datos.textos[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Datos.enteros.Remove(key);
            Datos.textos.Remove(key);
        }

        public static void Save()
        {
            if (datos != null) File.WriteAllText(Ruta, JsonSerializer.Serialize(datos));
        }
    }

    /// <summary>Los campos públicos de las clases [Serializable], como JsonUtility; un JSON roto tira excepción.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions opciones = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    tipo =>
                    {
                        foreach (JsonPropertyInfo p in tipo.Properties.Where(p => !(p.AttributeProvider is FieldInfo)).ToList())
                            tipo.Properties.Remove(p);
                    }
                }
            }
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), opciones);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, opciones);
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded }

    public class AudioClip : Object
    {
        public AudioDataLoadState loadState { get; private set; }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public static class Resources
    {
        /// <summary>Un clip por cada archivo de src/Assets/Resources, copiado al lado del compilado.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string carpeta = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            if (typeof(T) != typeof(AudioClip) || !Directory.Exists(carpeta)) return null;
            string nombre = Path.GetFileName(path);
            bool hay = Directory.EnumerateFiles(carpeta).Any(f => Path.GetFileNameWithoutExtension(f) == nombre);
            return hay ? new AudioClip { name = nombre } as T : null;
        }
    }

    /// <summary>Guarda su estado (clip, volumen, sonando o en pausa, cada disparo); no suena nada.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool ignoreListenerPause { get; set; }
        public float time { get; set; }

        /// <summary>Está reproduciendo su clip.</summary>
        public bool Sonando { get; private set; }

        /// <summary>Quedó en pausa y UnPause la retoma.</summary>
        public bool Pausada { get; private set; }

        /// <summary>El nombre de cada clip que se disparó con PlayOneShot, en orden.</summary>
        public List<string> Disparos { get; } = new List<string>();

        public void Play()
        {
            time = 0f;
            Sonando = clip != null;
            Pausada = false;
        }

        public void Pause()
        {
            Pausada = Sonando;
            Sonando = false;
        }

        public void UnPause()
        {
            Sonando = Pausada || Sonando;
            Pausada = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) => Disparos.Add(clip.name);
    }
}
