/*
 * Spins a set of phrase labels around a sphere of `radius` and periodically swaps their texts.
 * SetData creates a share of the phrases as labels and gives each one a start angle. Play opens
 * the labels and starts three coroutines while `_isPlaying` holds: one re-rolls the spin direction
 * every SETDIRECTIONINTERVAL seconds, one moves every label each frame, and one periodically
 * closes all labels and refills them with reshuffled phrases. Boom stops the spin and pushes
 * labels outward while fading and shrinking them. Each UI_TagCloudLabel sets its own position,
 * scale and alpha from its rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom;
using MathBase;
using UnityEngine;

public class UI_TagCloud : UI_Element
{
    public enum RotateDirection
    {
        /// <summary>
        /// Negative and Positive give a fixed sign and Randomized re-rolls the sign. None gives
        /// that axis no spin, but a random start angle.
        /// </summary>
        Negative = -1,
        None = 0,
        Positive = 1,
        Randomized = 2
    };

    [Serializable]
    public class AxisRotationInfo
    {
        [Tooltip("Enable/disable axis")]
        public bool enabled;
        [Tooltip("If none, then get randomized")]
        public RotateDirection direction;
        [Tooltip("Rotation amplitude (in angles)")]
        public float amplitude;
        [Tooltip("Rotation speed")]
        public float speed;

        public AxisRotationInfo()
        {
            enabled = false;
            direction = RotateDirection.None;
            amplitude = 1.0f;
            speed = 1.0f;
        }
    }

    /// <summary>
    /// Seconds between re-rolls of the spin direction.
    /// </summary>
    const Single SETDIRECTIONINTERVAL = 5.0f;

    public AxisRotationInfo axisX, axisY, axisZ;
    public float radius = 1.0f;
    public float minAngleBetweenLabels = 1.0f;
    public UI_TagCloudLabel labelPrefab = null;
    public float boomSpeed = 1.0f;
    public float boomScalingSpeed = 1.0f;
    public float updateDataInterval = 5.0f;
    /// <summary>
    /// Percent of phrases shown at once, rounded up. Example: 10 phrases at 30 give 3 labels, and
    /// at 25 also 3.
    /// </summary>
    public float percentOfPhrasesAtOnce = 30.0f;
    
    string[] _allPhrases = new string[] {};
    int _phrasesAtOnce = 0;
    UI_TagCloudLabel[] labels;
    /// <summary>
    /// Rotation per second on each axis, applied by UI_TagCloudLabel.Move.
    /// </summary>
    Vector3 _direction = Vector3.one;
    
    bool _isPlaying = false;
    Coroutine _setDirectionCoroutine;
    Coroutine _playingCoroutine;
    Coroutine _updateDataCoroutine;

    public void Play()
    {
        // Guard against starting a second set of coroutines.
        if(_isPlaying)
            return;

        _isPlaying = true;

        foreach (var label in labels)
            label.Open();

        _setDirectionCoroutine = StartCoroutine(SetDirection());
        _playingCoroutine = StartCoroutine(Playing());
        _updateDataCoroutine = StartCoroutine(UpdateDataRoutine());
    }

    public void Stop()
    {
        // The coroutines exit on their next pass once the flag is false.
        _isPlaying = false;

        foreach (var label in labels)
            label.Close();
    }

    public void Pause()
    {
        // Only clears the flag, so the coroutines end and the labels stay open and still.
        _isPlaying = false;
    }

    float CalcAxisRotationDirection(AxisRotationInfo axis)
    {
        float val = 0.0f;

        if(axis.enabled)
        {
            switch (axis.direction)
            {
                    case RotateDirection.Negative:
                        val = -1.0f;
                    break;

                    case RotateDirection.Positive:
                        val = +1.0f;
                    break;

                    case RotateDirection.Randomized:
                        // Range(0, 100) on ints returns 0 to 99, so each sign has an even chance.
                        val = UnityEngine.Random.Range(0, 100) < 50 ? -1.0f : +1.0f;
                    break;
            }
        }

        return val;
    }

    float CalcAxisAngle(AxisRotationInfo axis, int index)
    {
        float val = 0.0f;
        if(axis.enabled)
        {
            switch(axis.direction)
            {
                case RotateDirection.Negative:
                case RotateDirection.Positive:
                    // Fixed-direction axes spread labels evenly. Example: 4 labels get 0, 90, 180
                    // and 270.
                    val = (360.0f / labels.Length) * index;
                    break;
                    
                default:
                    // None and Randomized get a random start angle within ±amplitude.
                    val = UnityEngine.Random.Range(-axis.amplitude, axis.amplitude);
                    break;
            }
        }

        return val;
    }

    public IEnumerator SetDirection()
    {
        while (_isPlaying)
        {
            // A disabled axis contributes 0, so it does not spin.
            _direction.Set(
                CalcAxisRotationDirection(axisX) * axisX.speed,
                CalcAxisRotationDirection(axisY) * axisY.speed,
                CalcAxisRotationDirection(axisZ) * axisZ.speed
            );

            yield return new WaitForSeconds(SETDIRECTIONINTERVAL);
        }
    }

    public IEnumerator Playing()
    {
        while (_isPlaying)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].Move(_direction);
            }

            yield return null;
        }
    }

    public bool IsPlaying()
    {
        return _isPlaying;
    }

    IEnumerator UpdateDataRoutine()
    {
        while (IsPlaying())
        {
            // The wait comes first, so the first swap happens one interval after Play.
            yield return new WaitForSeconds(updateDataInterval);

            for (int i = 0; i < labels.Length - 1; i++)
            {
                labels[i].Close();
            }

            // The refill runs only after the last label has finished closing; this needs at least
            // one label.
            labels[labels.Length - 1].onCloseFinished += UpdateData;
            labels[labels.Length - 1].Close();
        }
    }

    void UpdateData()
    {
        // The first _phrasesAtOnce entries of a shuffled index sequence pick distinct phrases.
        var shuffled = MathBase.Misc.ShuffleSequence(0, _allPhrases.Length - 1);
        for (int i = 0; i < _phrasesAtOnce; i++)
        {
            labels[i].SetText(_allPhrases[shuffled[i]]);
        }

        // Every text is set before any label reopens.
        for (int i = 0; i < _phrasesAtOnce; i++)
        {
            labels[i].Open();
        }
    }

    public void SetData(string[] phrases)
    {
        if(labels != null)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                Destroy(labels[i].gameObject);
            }
        }

        _allPhrases = phrases;
        // Clamping keeps the label count within the phrase count.
        _phrasesAtOnce = Mathf.CeilToInt(_allPhrases.Length * percentOfPhrasesAtOnce * 0.01f);
        _phrasesAtOnce = Mathf.Clamp(_phrasesAtOnce, 0, _allPhrases.Length);
        labels = new UI_TagCloudLabel[_phrasesAtOnce];

        var angleBetweenLabels = 360.0f / labels.Length;

        for (int i = 0; i < _phrasesAtOnce; i++)
        {
            var go = Instantiate(labelPrefab.gameObject);
            var tr = go.transform;
            tr.parent = transform;

            var label = tr.GetComponent<UI_TagCloudLabel>();
            var currentRotation = new Vector3(
                CalcAxisAngle(axisX, i),
                CalcAxisAngle(axisY, i),
                CalcAxisAngle(axisZ, i));
            
            label.Init();
            label.SetCurrentRotation(radius, currentRotation);
            // Target equals current at first, so no label starts mid-turn.
            label.SetTargetRotation(currentRotation);
            labels[i] = label;
        }
    }

    IEnumerator BoomIter(float delay, float lifespan)
    {
        yield return new WaitForSeconds(delay);
        
        // Stops the spin and refresh coroutines before the labels fly outward.
        Pause();

        float tStart = GameplayTime.time;
        Vector3[] dirs = new Vector3[labels.Length];
        Single[] scales = new Single[labels.Length];
        for (Int32 i = 0; i < labels.Length; i++)
        {
            // Outward direction and starting scale are captured once, before any movement.
            dirs[i] = labels[i].transform.localPosition.normalized;
            scales[i] = labels[i].transform.localScale.x;
        }

        while (GameplayTime.time < tStart + lifespan)
        {
            float deltaTime = GameplayTime.deltaTime;

            for (int i = 0; i < labels.Length; i++)
            {
                Transform trans = labels[i].transform;
                // The step is per frame, not scaled by deltaTime.
                trans.localPosition += dirs[i] * boomSpeed;
                // Alpha falls with squared distance: 1 on the sphere and 0.25 at twice the radius.
                labels[i].SetAlphaValue((radius * radius) / trans.localPosition.sqrMagnitude);
                // Shrinks by the starting scale per second times boomScalingSpeed. At speed 1 it
                // reaches the 0.001 floor after about one second.
                labels[i].SetScale(trans.localScale.x - scales[i] * deltaTime * boomScalingSpeed);
            }

            // Decays toward zero, and the reduced boomSpeed stays on the component for later
            // booms.
            boomSpeed = Mathf.Clamp(boomSpeed - deltaTime * boomScalingSpeed * 2.0f, 0.0f, boomSpeed);

            yield return null;
        }

        for (Int32 i = 0; i < labels.Length; i++)
            labels[i].Close();
    }

    public void Boom(float delay, float lifespan)
    {
        StartCoroutine(BoomIter(delay, lifespan));
    }

    protected override void InitHandler()
    {
        // Fills texts and opens the labels that SetData created.
        UpdateData();
    }

    protected override void OnClickHandler()
    {
    }

    protected override void OnHoverHandler(bool isOver)
    {
    }

    protected override void OpenHandler()
    {
        Play();
    }

    protected override void CloseHandler()
    {
        // Stopping is put off until the close finishes; subscribed once, also when a reopen cut a
        // close short.
        onCloseFinished -= Stop;
        onCloseFinished += Stop;
    }

    protected override void SetActiveHandler(bool active)
    {
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        // Keeps amplitudes non-negative for the ±amplitude random range.
        if (axisX.amplitude < 0.0f) axisX.amplitude = 0.0f;
        if (axisY.amplitude < 0.0f) axisY.amplitude = 0.0f;
        if (axisZ.amplitude < 0.0f) axisZ.amplitude = 0.0f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(_setDirectionCoroutine != null)
            StopCoroutine(_setDirectionCoroutine);

        if (_playingCoroutine != null)
            StopCoroutine(_playingCoroutine);
    }
}

/// <summary>
/// One phrase on the cloud's sphere. Its position comes from rotating a point at `radius` on local
/// z, and its scale and alpha follow its depth on z.
/// </summary>
public class UI_TagCloudLabel : UI_Element 
{
    UILabel _label;

    float _radius;
    string _textKey = string.Empty;

    Vector3 _currentRotation = Vector3.zero;
    Vector3 _targetRotation = Vector3.zero;

    [Range(0.0f, 1.0f)]
    public float maxAlpha = 1.0f;

    public float maxScale = 1.0f;
    float _alphaValue = 1.0f;

    public void SetText(string text)
    {
        _textKey = text;
        // The text is always shown in upper case; `_label` comes from InitHandler, so Init must
        // run first.
        _label.SetText(_textKey, null, null, TextInterface.ForcedCase.Upper);
    }

    public void SetAlphaValue(float alpha)
    {
        _alphaValue = alpha;
	    // Only negative values are clamped; the stored value is re-applied every frame by Update.
	    if(_alphaValue<=0.0f)
	    {
	    	_alphaValue = 0.0f;
	    }
        SetAlpha(_alphaValue);
    }

    public void SetScale(float scale)
    {
	float new_scale = scale;
	    
	    // A floor of 0.001 keeps the scale from reaching zero or going negative.
	    if(new_scale<=0.0f)
	    {
	    	new_scale = 0.001f;
	    }

        transform.localScale = Vector3.one * new_scale;
    }

    public void SetCurrentRotation(float radius, Vector3 rotation)
    {
        _radius = radius;
        _currentRotation = rotation;

        var tr = transform;
        // Starts at (0, 0, radius) and rotates about X, then Y, then Z; changing the order gives a
        // different position.
        tr.localPosition = Vector3.forward * _radius;
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(rotation.x, VectorMath.Axis.X);
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(rotation.y, VectorMath.Axis.Y);
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(rotation.z, VectorMath.Axis.Z);
        
        SetScale();
    }

    public Vector3 GetCurrentRotation()
    {
        return _currentRotation;
    }

    public void SetTargetRotation(Vector3 rotation)
    {
        _targetRotation = rotation;
    }

    public Vector3 GetTargetRotation()
    {
        return _targetRotation;
    }

    public void Move(Vector3 direction)
    {
        // The target is one second of motion ahead and is only stored.
        _targetRotation = _currentRotation + direction;
        Vector3 step = direction * Time.deltaTime;
        _currentRotation += step;

        var tr = transform;
        // Rotates the current position by this frame's step only, instead of rebuilding it from
        // _currentRotation.
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(step.x, VectorMath.Axis.X);
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(step.y, VectorMath.Axis.Y);
        tr.localPosition = tr.localPosition.ApplyRotationMatrix(step.z, VectorMath.Axis.Z);

        SetScale();
    }

    void SetScale()
    {
        // Depth factor (r - z) / 2r: 1 at z = -radius, 0.5 at z = 0 and 0 at z = +radius. Scale
        // and alpha both follow it.
        var scale = (_radius - transform.localPosition.z) / (_radius * 2.0f);
        var sc = scale * maxScale;
	    
	    if(sc<=0.0f)
	    {
	    	sc = 0.001f;
	    }
	    
        transform.localScale = Vector3.one * sc;
        SetAlphaValue(scale * maxAlpha);
    }
    
    protected override void CloseHandler()
    {
    }

    protected override void InitHandler()
    {
        // Must run before SetText, which writes into this label.
        _label = GetComponentInChildren<UILabel>();
    }

    protected override void OnClickHandler()
    {
    }

    protected override void OnHoverHandler(bool isOver)
    {
    }

    protected override void OpenHandler()
    {
    }

    protected override void SetActiveHandler(bool active)
    {
    }

    void Update()
    {
        // Applies the last stored alpha again every frame.
        SetAlphaValue(_alphaValue);
    }
}
