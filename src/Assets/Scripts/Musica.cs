using UnityEngine;

/// <summary>
/// Música de fondo en bucle; se prende y se apaga, y la elección queda guardada.
/// </summary>
public class Musica : MonoBehaviour
{
    const string Clave = "agencia_musica";
    const float Volumen = 0.45f;

    static Musica instancia;

    AudioSource fuente;
    bool sonando;

    public static bool Encendida
    {
        // Counts as on when nothing has been saved yet.
        get { return PlayerPrefs.GetInt(Clave, 1) == 1; }
        // The value is saved at once. Before Crear there is no instance, so only the preference
        // changes.
        set { PlayerPrefs.SetInt(Clave, value ? 1 : 0); PlayerPrefs.Save(); if (instancia != null) instancia.Aplicar(); }
    }

    public static void Crear(GameObject dueno)
    {
        // Only one instance exists. If the clip is missing, instancia stays null and later calls
        // try to load it again.
        if (instancia != null) return;
        AudioClip clip = Resources.Load<AudioClip>("musica");
        if (clip == null) return;
        instancia = dueno.AddComponent<Musica>();
        instancia.fuente = dueno.AddComponent<AudioSource>();
        clip.LoadAudioData();
        instancia.fuente.clip = clip;
        instancia.fuente.loop = true;
        instancia.fuente.playOnAwake = false;
        instancia.fuente.spatialBlend = 0f;
        instancia.fuente.volume = Volumen;
        // Keeps playing while AudioListener.pause is set.
        instancia.fuente.ignoreListenerPause = true;
        instancia.Aplicar();
    }

    void Aplicar()
    {
        // sonando makes repeated calls with the same setting do nothing.
        if (Encendida && !sonando)
        {
            // UnPause arranca donde quedó si ya sonó antes; solo la primera vez empieza de cero.
            if (fuente.time > 0f) fuente.UnPause();
            else fuente.Play();
            sonando = true;
        }
        else if (!Encendida && sonando)
        {
            fuente.Pause();
            sonando = false;
        }
    }
}
