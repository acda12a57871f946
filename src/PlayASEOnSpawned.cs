using UnityEngine;
public class PlayASEOnSpawned:MonoBehaviour
{
    public AudioSourceExtended[] audioSources;

    /// <summary>
    /// Restarts every listed audio source each time this object is spawned.
    /// </summary>
    void OnSpawned()
    {
        foreach (var audioSource in audioSources)
        {
            audioSource.Play();
        }
    }
}
