/*
 * Plays short sound effects through one AudioSource held by a single Sonidos instance. Crear must
 * run first: it adds the component and source to the given object and loads whichever named clips
 * exist under Resources/sonidos. Tocar does nothing before Crear, while sounds are off, for an
 * unknown name, or while a clip is still loading. The on/off choice is kept in PlayerPrefs and
 * defaults to on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Efectos de sonido cargados desde Resources, con un AudioSource compartido.
/// Se pueden apagar y la elección queda guardada.
/// </summary>
public class Sonidos : MonoBehaviour
{
    const string Clave = "agencia_sonidos";

    static Sonidos instancia;

    AudioSource fuente;
    readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    public static bool Encendidos
    {
        get { return PlayerPrefs.GetInt(Clave, 1) == 1; }
        set { PlayerPrefs.SetInt(Clave, value ? 1 : 0); PlayerPrefs.Save(); }
    }

    public static void Crear(GameObject dueno)
    {
        // Later calls are ignored, so the first owner keeps the only source.
        if (instancia != null) return;
        instancia = dueno.AddComponent<Sonidos>();
        instancia.fuente = dueno.AddComponent<AudioSource>();
        instancia.fuente.playOnAwake = false;
        instancia.fuente.spatialBlend = 0f;
        instancia.fuente.ignoreListenerPause = true;
        string[] comprados = { "click", "venta", "compra", "mejora", "ganga", "nivel", "logo" };
        foreach (string nombre in comprados)
        {
            AudioClip clip = Resources.Load<AudioClip>("sonidos/" + nombre);
            if (clip == null) continue; // Sin audio cargado = mudo, no es un error.
            clip.LoadAudioData();
            instancia.clips[nombre] = clip;
        }
    }

    public static void Tocar(string nombre, float volumen = 1f)
    {
        if (instancia == null || !Encendidos) return;
        AudioClip clip;
        if (!instancia.clips.TryGetValue(nombre, out clip)) return;
        if (clip.loadState == AudioDataLoadState.Loading) return;
        // PlayOneShot lets clips overlap on the same source instead of cutting each other off.
        instancia.fuente.PlayOneShot(clip, volumen);
    }

    /// <summary>
    /// Each left-button press plays "click" at 0.8 volume, whatever the press lands on.
    /// </summary>
    void Update()
    {
        // Cualquier clic suena.
        if (Input.GetMouseButtonDown(0)) Tocar("click", 0.8f);
    }
}
