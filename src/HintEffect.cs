using Game;
using UnityEngine;

/// <summary>
/// Highlight played over a target: shown at the target's position, with its animation and
/// particles restarted, and hidden after the given duration.
/// </summary>
public class HintEffect : MonoBehaviour {
    private const string ONHINTEND = "OnHintEnd";

    public void ShowHint(float duration, Transform target) {
        transform.position = target.position;
        gameObject.SetActive(true);

        Animation anim = GetComponent<Animation>();
        if (anim != null) {
            anim.Stop();
            anim.Play();
        }
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
            ps.Stop(false);
            ps.Play(false);
        }

        Waiter.Stop(gameObject, ONHINTEND);
        Waiter.Run(gameObject, ONHINTEND, duration, GameManager.Time, GameManager.DeltaTime, null, Hide);
    }

    private void Hide() {
        gameObject.SetActive(false);
    }
}
