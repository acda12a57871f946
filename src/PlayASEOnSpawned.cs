using UnityEngine;
public class PlayASEOnSpawned:MonoBehaviour
{
    public AudioSourceExtended[] audioSources;

    /// <summary>
    /// Restarts every listed audio source each time this object is spawned. A new instance is
    /// spawned before its sources' Start, so each is initialised first.
    /// </summary>
    void OnSpawned()
    {
        foreach (var audioSource in audioSources)
        {
            audioSource.Init();
            audioSource.Play();
        }
    }
}
