/*
 * Hint button that refills a progress bar over fillTime and, when clicked while full, uses the
 * hint on an object to find. A click on a full bar does several things: it plays a sound and
 * particles, restarts the refill and picks the preset target or a random unfound object. It then
 * broadcasts OnHintIn and, after hintDelay, shows a hint effect on that object. OnHintOut follows
 * when the effect's time ends or when there is nothing to highlight. While FillProgress runs it
 * raises _blocked, so both listen checks refuse input, and it replays a pending hover when it
 * finishes. Disable stops and empties the bar, and enabling restarts the fill from zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using Game;
using UnityEngine;
using UsefulBase;
using MathBase;

public class HintBoard : UI_ButtonAnimated {
    [AudioKeySelector]
    public string onActivateSFX = string.Empty;
    public UIProgressBar hintProgress = null;
    public UIProgressBar hintProgressFocused = null;
    public AnimatedAlpha hintFocusedAlpha = null;
    public AnimatedAlpha hintProgressFocusedAlpha = null;
    public ParticleSystem particleEffect = null;
    public float particlesPlaybackShift = 1F;
    public float particlesLifespan = 0.5F;
    public HintEffect hintEffect = null;
    public float hintDelay = 0.5F;
    public float hintSimulationTime = 1.0F;
    public float fillTime = 5.0F;
    public float changeAlphaTime = 1.0F;
    /// <summary>
    /// Created from hintEffect on the first highlight and reused afterwards.
    /// </summary>
    private HintEffect _hintEffectInstance = null;
    /// <summary>
    /// Seconds between fill ticks; with fillTime 5 each tick adds 0.05 / 5 = 0.01, so 100 ticks
    /// fill the bar.
    /// </summary>
    private float _interval = 0.05F;
    private bool _blocked = false;
    /// <summary>
    /// Pending highlight target, set on click and consumed by HighlightRandomObject.
    /// </summary>
    private ObjectToFind _otfToHighlight = null;
    /// <summary>
    /// Preset target used instead of a random pick; nothing here clears it, so it stays in effect
    /// until SetTargetObject is called again.
    /// </summary>
    private ObjectToFind _hintTarget = null;
    /// <summary>
    /// Handle of the running fill, set back to null when the fill completes; OnClickEnd reads it.
    /// </summary>
    private Coroutine _fillProgress = null;

    public void SetTargetObject(ObjectToFind target) {
        _hintTarget = target;
    }

    private void ActivateParticles() {
        particleEffect.Play(true);
        // Jumps the freshly started system forward so it begins partway through; zero or negative
        // leaves it at the start.
        if (particlesPlaybackShift > 0F) {
            particleEffect.time = particlesPlaybackShift;
        }
    }

    private void DeactivateParticles() {
        particleEffect.Stop(true);
    }

    private IEnumerator FillProgress() {
        _blocked = true;

        float step = _interval / fillTime;
        float t = 0F;
        float alphaStep = 1F / changeAlphaTime;
        float alphaCurrent = 0F;
        while (t < fillTime) {
            yield return new WaitForSeconds(_interval);
            t += _interval;

            hintProgress.value += step;
            hintProgressFocused.value = hintProgress.value;

            // Alpha fades in only over the last changeAlphaTime seconds: with changeAlphaTime 1
            // and _interval 0.05, each of the final 20 ticks adds 0.05.
            if (t >= fillTime - changeAlphaTime) {
                alphaCurrent += alphaStep * _interval;
                SetHintAlpha(alphaCurrent);
            }
        }

        // The summed float steps can land slightly off 1, so the bar is clamped and alpha forced
        // to full.
        hintProgress.value = Mathf.Clamp01(hintProgress.value);
        hintProgressFocused.value = hintProgress.value;
        SetHintAlpha(1F);

        _blocked = false;
        // Hover events were refused while blocked, so the hover state is synced now and, if the
        // pointer is still over the button, the hover handler runs.
        _lastIsOver = _isOver;
        if (_isOver && CanListenOnHover()) {
            OnHoverHandler(_isOver);
        }
        _fillProgress = null;
    }

    private void SetHintAlpha(float a) {
        hintFocusedAlpha.alpha = a;
        hintProgressFocusedAlpha.alpha = a;
    }

    private void ResetProgress() {
        SetHintAlpha(0F);
        hintProgress.value = 0F;
        hintProgressFocused.value = 0F;
        // Stopping first means a reset during a fill restarts from zero rather than running two
        // fills at once.
        UtilsBase.StopCoroutine(this, ref _fillProgress);
        UtilsBase.StartCoroutine(this, ref _fillProgress, FillProgress());
    }

    public void PlayHighlighter(Transform target) {
        _hintEffectInstance.ShowHint(hintSimulationTime, target);
    }

    public void StopHighlighter() {
    }

    public void GetRandomObject() {
        if (hintEffect == null) { return; }
        SceneManager_FindObjects sceneManager = SceneManager.Instance<SceneManager_FindObjects>();

        if (sceneManager.currentState != GameState.FindObjects_LookingForObjects) { return; }
        var objects = sceneManager.GetCurrentObjectsToFind();

        // The scan starts at a random index and wraps: with 4 objects and r = 2 the order is 2, 3,
        // 0, 1, and the first unfound object is taken. If all are found nothing is stored.
        int r = UnityEngine.Random.Range(0, objects.Length);

        ObjectToFind otf = null;
        for (int i = 0; i < objects.Length ; i++) {
            int j = r++ % objects.Length;
            if ( ! objects[j].isFound) {
                otf = objects[j];
                break;
            }
        }
        if (otf == null) { return; }
        _otfToHighlight = otf;
    }

    public void OnHighlightEnd() {
        Messenger.Broadcast(GameEvent.OnHintOut.ToString());
    }

    public void HighlightRandomObject() {
        // Without a pending target the hint ends at once, so OnHintOut listeners still get their
        // signal.
        if (_otfToHighlight == null) {
            OnHighlightEnd();
            return;
        }
        ObjectToFind otf = _otfToHighlight;
        // Cleared before use so a repeated call cannot show the same hint twice.
        _otfToHighlight = null;

        if (_hintEffectInstance == null) {
            // The instance is spawned at the first target's position; later calls reuse it and
            // only reset its rotation to the prefab's.
            _hintEffectInstance = (Instantiate(hintEffect.gameObject, otf.transform.position, hintEffect.transform.rotation) as GameObject).GetComponent<HintEffect>();
        } else {
            _hintEffectInstance.transform.rotation = hintEffect.transform.rotation;
        }

        PlayHighlighter(otf.transform);

        // OnHighlightEnd, and with it OnHintOut, is tied to a wait of hintSimulationTime, the same
        // duration passed to ShowHint.
        Waiter.Run(gameObject, "WaitForHighlightEnd", hintSimulationTime, GameManager.Time, GameManager.DeltaTime, null, OnHighlightEnd, OnHighlightEnd);
    }

    public void Disable(bool isDisabled) {
        if (isDisabled) {
            UtilsBase.StopCoroutine(this, ref _fillProgress);
            SetHintAlpha(0F);
            hintProgress.value = 0F;
            hintProgressFocused.value = 0F;
        } else {
            ResetProgress();
        }
    }

    protected override void OnValidate() {
        base.OnValidate();
        // Keeps fillTime at least 0.4 seconds and the fade no longer than the fill.
        if (fillTime <= 0.4F) {
            fillTime = 0.4F;
        }
        if (changeAlphaTime > fillTime) {
            changeAlphaTime = fillTime;
        }
    }

    protected override void OnOpenEnd() {
        base.OnOpenEnd();
        ResetProgress();
    }

    protected override void OnClickEnd() {
        // Blocks input before the base handler runs, so a second click can't retrigger during the
        // click animation, unless the refill has already ended.
        _blocked = _fillProgress != null;
        base.OnClickEnd();
    }

    protected override void InitHandler() {
        base.InitHandler();
        
        // The same fade cap as OnValidate, applied at runtime.
        if (changeAlphaTime > fillTime) {
            changeAlphaTime = fillTime;
        }
    }

    protected override void OpenHandler() {
        base.OpenHandler();

    }

    protected override void CloseHandler() {
        base.CloseHandler();

    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);

    }

    protected override void OnClickHandler() {
        base.OnClickHandler();
        // The bar counts as full above 0.99.
        if (hintProgress.value > 0.99F) {
            AudioSourceExtended.Play(transform.position, onActivateSFX);

            // Restarting the fill also raises _blocked, so further clicks are refused until the
            // bar is full again.
            ResetProgress();

            ActivateParticles();

            // A preset target takes priority over a random pick.
            if (_hintTarget == null) {
                GetRandomObject();
            } else {
                _otfToHighlight = _hintTarget;
            }

            Waiter.Run(gameObject, "ParticleEffect_HintClicked", particlesLifespan, GameManager.Time, GameManager.DeltaTime, null, DeactivateParticles, null);

            // Nothing is broadcast and no highlight waits when there is no object to highlight.
            if (_otfToHighlight == null) { return; }
            Messenger.Broadcast<Transform>(GameEvent.OnHintIn.ToString(), _otfToHighlight.HintTarget);

            // OnHintIn goes out at once, while the highlight itself starts hintDelay seconds
            // later.
            Waiter.Run(gameObject, "ShowHighlighter", hintDelay, GameManager.Time, GameManager.DeltaTime, null, HighlightRandomObject, null);

        }

        // Counted on every click that reaches this handler, whether or not the bar was full.
        ProfileManager.playerStats.helpUsedCount++;
    }

    /// <summary>
    /// Clicks are accepted only while no fill is running and the scene is in the
    /// looking-for-objects state.
    /// </summary>
    public override bool CanListenOnClick() {
        return base.CanListenOnClick() &&
            ! _blocked &&
            SceneManager.GetState() == GameState.FindObjects_LookingForObjects;
    }

    public override bool CanListenOnHover() {
        return base.CanListenOnHover() &&
            ! _blocked &&
            SceneManager.GetState() == GameState.FindObjects_LookingForObjects;
    }

}
