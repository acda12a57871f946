/*
 * Wraps a Unity AudioSource so one component can play a clip with layered volume and pitch
 * controls, fades, pausing, and reactions to game pause and time scale. Init decides whether to
 * play through the attached AudioSource directly or through a small pool of cloned child sources,
 * so overlapping plays from one component can sound together. Every volume or pitch change
 * recomputes a product of factors and writes it to all sources in _sources. Play picks an idle
 * source and starts coroutines that poll game pause and time scale each frame. Stop halts
 * everything and despawns the object when a PoolInterface is present. Until Init has run, Play,
 * Stop and Pause do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UsefulBase;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceExtended : MonoBehaviour
{
    /// <summary>
    /// Upper bound on pooled sources made by CreateSource; once reached, GetSourceNotPlaying stops
    /// and reuses the first source, so a fourth overlapping play cuts that one off.
    /// </summary>
    private const Int32 POOLLIMIT = 3;

    public AudioClip audioClip = null;

    /// <summary>
    /// When true, the Volume setter also multiplies in the static volumeCoefGlobal.
    /// </summary>
    public Boolean useGlobalVolume = true;

    /// <summary>
    /// Each listener coroutine starts only if its flag is set; useTimeScaleListening also decides
    /// whether Pitch and the fades follow scaled or unscaled time.
    /// </summary>
    public Boolean useTimeScaleListening = true;
    public Boolean useGamePauseListening = true;

    /// <summary>
    /// With fadeOnGamePause, a game pause lowers the volume by volumeCoefOnFade instead of pausing
    /// playback.
    /// </summary>
    public Boolean fadeOnGamePause = false;
    public Single volumeCoefOnFade = 0.15f;

    public Boolean repeat = false;
    public Single repeatInterval = 1.0f;

    /// <summary>
    /// Caller-set Volume, one factor of the product computed in the Volume setter.
    /// </summary>
    protected Single _volumeLocal = 1.0f;

    /// <summary>
    /// Fade factor that FadeIn drives up to 1 and FadeOut drives down to 0.
    /// </summary>
    protected Single _volumeFade = 1.0f;

    /// <summary>
    /// _baseVolume is the database volume for the clip; _identVolume and _identPitch are the
    /// authored AudioSource volume and pitch captured by Init, so inspector values act as
    /// multipliers.
    /// </summary>
    protected Single _baseVolume = 1.0f;
    protected Single _identVolume = 1.0f;
    protected Single _identPitch = 1.0f;
    protected Single _pitch = 1.0f;
    /// <summary>
    /// Game-pause factor, either 1 or volumeCoefOnFade, set by OnGamePauseChanged.
    /// </summary>
    protected Single _volumeOffCoefficient = 1.0f;
    private Boolean _isPaused = false;

    /// <summary>
    /// Init clears this when the GameObject has extra components or children, since cloning it for
    /// the pool would copy them too.
    /// </summary>
    protected Boolean _createPool = true;

    protected Boolean _isInitialized = false;
    protected Boolean _started = false;
    protected AudioSource _mainSource = null;
    /// <summary>
    /// Template clone made by Init with its AudioSourceExtended removed; pooled sources are
    /// instantiated from it, and it carries the loop flag they inherit.
    /// </summary>
    private AudioSource _original = null;
    protected List<AudioSource> _sources = null;
    /// <summary>
    /// Source started by the most recent fresh Play; PlaybackTime reads and seeks it.
    /// </summary>
    private AudioSource _lastPlay = null;

    private Int32 _preloadAmount = 1;

    /// <summary>
    /// Handles to the listener and fade coroutines; each slot is stopped before a new coroutine is
    /// started in it.
    /// </summary>
    private Coroutine _gamePauseListener;
    private Coroutine _timeScaleListener;
    private Coroutine _fadeIn;
    private Coroutine _fadeOut;

    /// <summary>
    /// Shared by all instances; it takes effect on an instance only the next time that instance's
    /// Volume setter runs.
    /// </summary>
    public static Single volumeCoefGlobal = 1.0f;

    #region Private methods.

    /// <summary>
    /// Clones _original into a new child at the local origin, names it by its index and adds it to
    /// _sources; returns null when there is no pool. The clip is cleared so FindSourceWithClip
    /// skips the source until Play assigns one.
    /// </summary>
    private AudioSource CreateSource()
    {
        if (!_createPool)
            return null;
        lock (_sources)
        {
            AudioSource newSource = Instantiate(_original);
            newSource.clip = null;
            //Set the parent:
            Transform sourceT = newSource.transform;
            sourceT.parent = transform;
            sourceT.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            sourceT.localRotation = Quaternion.identity;
            sourceT.name = String.Format("AudioSource_{0}", _sources.Count);
            sourceT.SetAsLastSibling();
            _sources.Add(newSource);
            return newSource;
        }
    }

    /// <summary>
    /// Returns the first idle source; if all are playing, grows the pool up to POOLLIMIT, else
    /// stops and reuses _sources[0]. Without a pool, _sources holds only _mainSource, so a new Play
    /// restarts it.
    /// </summary>
    private AudioSource GetSourceNotPlaying()
    {
        lock (_sources)
        {
            for (Int32 i = 0; i < _sources.Count; i++)
            {
                AudioSource source = _sources[i];
                if (!source.isPlaying)
                    return source;
            }
        }
        if (_createPool && _sources.Count < POOLLIMIT)
            return CreateSource();
        _sources[0].Stop();
        return _sources[0];
    }

    /// <summary>
    /// Returns the first source whose current clip has this name, or null; sources keep their clip
    /// after finishing, so a match may be idle.
    /// </summary>
    public AudioSource FindSourceWithClip(String clipName)
    {
        lock (_sources)
        {
            Int32 count = _sources.Count;
            for (Int32 i = 0; i < count; i++)
            {
                AudioSource source = _sources[i];
                if (source.clip != null && source.clip.name.Equals(clipName))
                    return source;
            }
            return null;
        }
    }

    #endregion


    #region Public methods and properties.

    /// <summary>
    /// In pool mode the loop flag lives on _original, which Set keeps in step with every pooled
    /// source.
    /// </summary>
    public Boolean Loop
    {
        get
        {
            return _createPool ?
                _original.loop : 
                _mainSource.loop;
        }
    }

    /// <summary>
    /// Re-applies Volume so the new base reaches all sources at once.
    /// </summary>
    public virtual Single BaseVolume
    {
        get
        {
            return _baseVolume;
        }
        set
        {
            _baseVolume = value;
            Volume = _volumeLocal;
        }
    }

    /// <summary>
    /// Product of base, authored, local, fade and game-pause factors, times volumeCoefGlobal when
    /// useGlobalVolume is on; for example 0.8 × 0.5 × 1 × 1 × 1 × 0.5 gives 0.2 on each source.
    /// </summary>
    public virtual Single Volume
    {
        get
        {
            return _volumeLocal;
        }
        set
        {
            _volumeLocal = value;
            Single totalVolume = _baseVolume * _identVolume * _volumeLocal * _volumeFade * _volumeOffCoefficient;
            if (useGlobalVolume)
                totalVolume *= volumeCoefGlobal;
            lock (_sources)
            {
                foreach (AudioSource source in _sources)
                    source.volume = totalVolume;
            }
        }
    }

    /// <summary>
    /// Sources get the authored pitch times this value, times Time.timeScale when time-scale
    /// listening is on; pitch 1.5 at time scale 0.5 yields 0.75. A negative value plays backwards,
    /// so Play starts such a source at the clip end.
    /// </summary>
    public Single Pitch
    {
        get
        {
            return _pitch;
        }
        set
        {
            _pitch = value;
            Single totalPitch = _identPitch * _pitch;
            if (useTimeScaleListening)
                totalPitch *= Time.timeScale;
            lock (_sources)
            {
                foreach (AudioSource source in _sources)
                    source.pitch = totalPitch;
            }
        }
    }

    /// <summary>
    /// Stops current playback before swapping the clip, so the old clip never keeps sounding. Loop
    /// is written to _original as well, so sources created later inherit it; UpdateState then lets
    /// subclasses react.
    /// </summary>
    public void Set(AudioClip audioClip, Single pitch, Boolean loop)
    {
        if (isPlaying)
            Stop();
        this.audioClip = audioClip;
        Pitch = pitch;
        if (_createPool)
        {
            lock (_sources)
            {
                _original.loop = loop;
                foreach (AudioSource source in _sources)
                    source.loop = loop;
            }
        }
        else
        {
            _mainSource.loop = loop;
        }
        UpdateState();
    }

    public void Set(AudioClip audioClip, Single pitch)
    {
        //It needs to save with loop to fix bug, when the Loop was changed.
        Set(audioClip, pitch,
            _createPool ?
            _original.loop :
            _mainSource.loop);
    }

    /// <summary>
    /// Only the first source holding a clip of this name is checked.
    /// </summary>
    public Boolean ClipIsPlaying(String clipName)
    {
        AudioSource source = FindSourceWithClip(clipName);
        return (source != null && source.isPlaying);
    }

    public Single Length
    {
        get
        {
            return audioClip == null ? 0.0f : audioClip.length;
        }
    }

    /// <summary>
    /// Reports 0, and ignores seeks, when the last started source is not playing.
    /// </summary>
    public Single PlaybackTime
    {
        get
        {
            return (audioClip == null ||
                    _lastPlay == null ||
                    !_lastPlay.isPlaying)
                ? 0.0f
                : _lastPlay.time;
        }
        set
        {
            if (audioClip == null ||
                _lastPlay == null ||
                !_lastPlay.isPlaying)
                return;
            _lastPlay.time = value;
        }
    }

    /// <summary>
    /// The flags are assigned before Set and Play because Pitch and the listener startup read them;
    /// Init returns at once on an object that is already initialized.
    /// </summary>
    public static AudioSourceExtended Play(
        Vector3 pos,
        AudioClip clip,
        Single baseVolume,
        Single pitch,
        Boolean loop,
        Boolean useTimeScale,
        Boolean useGamePause,
        Boolean fadeOnGamePause)
    {
        // Spawns a pooled point source; nonlooping ones are despawned after the clip length at this
        // pitch, on unscaled time when time scale is ignored or the pause only fades.
        Transform sourceT = PoolInterface.Spawn(AudioManager.Instance.pointSourcePrefab, pos, Quaternion.identity);
        // Example: a 2 s clip at pitch -2 is despawned after 1 s; Mathf.Abs keeps the delay
        // positive for reverse playback.
        if (!loop)
            PoolInterface.Despawn(sourceT.GetComponent<PoolInterface>(), clip.length / Mathf.Abs(pitch), !useTimeScale || (useGamePause && fadeOnGamePause));
        AudioSourceExtended ase = sourceT.GetComponent<AudioSourceExtended>();
        ase.useTimeScaleListening = useTimeScale;
        ase.fadeOnGamePause = fadeOnGamePause;
        ase.useGamePauseListening = useGamePause;
        ase.Init();
        ase.Set(clip, pitch, loop);
        // Volume is reset so an earlier local volume from a reused pooled object does not carry
        // over; BaseVolume is set after Play, whose lookup by clip name would replace it.
        ase.Volume = 1.0f;
        ase.Play();
        ase.BaseVolume = baseVolume;
        return ase;
    }

    /// <summary>
    /// Resolves the key through AudioDataBase and uses the volume stored under the returned data
    /// key as base volume; an empty key or a missing clip returns null and spawns nothing.
    /// </summary>
    public static AudioSourceExtended Play(
        Vector3 pos,
        String key,
        Single pitch = 1.0f,
        Boolean loop = false,
        Boolean useTimeScale = true,
        Boolean useGamePause = true,
        Boolean fadeOnGamePause = false)
    {
        if (AudioDataBase.IsEmptyKey(key))
            return null;
        String dataKey = null;
        AudioClip clip = AudioDataBase.GetClip(key, out dataKey);
        if (clip == null)
            return null;

        return Play(pos, clip, AudioDataBase.GetVolumeOf(dataKey), pitch, loop, useTimeScale, useGamePause, fadeOnGamePause);
    }

    /// <summary>
    /// Fits the clip to the requested duration by scaling pitch.
    /// </summary>
    public static AudioSourceExtended Play(
        Vector3 pos,
        String key,
        Single pitch,
        Boolean loop,
        Boolean useTimeScale,
        Boolean useGamePause,
        Boolean fadeOnGamePause,
        Single length)
    {
        if (AudioDataBase.IsEmptyKey(key))
            return null;
        String dataKey = null;
        AudioClip clip = AudioDataBase.GetClip(key, out dataKey);
        if (clip == null)
            return null;
        //change pitch
        pitch *= clip.length / length;

        return Play(pos, clip, AudioDataBase.GetVolumeOf(dataKey), pitch, loop, useTimeScale, useGamePause, fadeOnGamePause);
    }

    /// <summary>
    /// Stops all sources first, so this instance plays only the new clip even if pooled sources
    /// were overlapping.
    /// </summary>
    public void Play(AudioClip clip, Single pitch = 1.0f)
    {
        Stop();
        Set(clip, pitch);
        Play();
    }

    /// <summary>
    /// Stopping the previous listener first means repeated Play calls leave one listener running.
    /// </summary>
    private void StartGamePauseChecking()
    {
        if (!useGamePauseListening) return;
        this.StopCoroutine(ref _gamePauseListener);
        this.StartCoroutine(ref _gamePauseListener, GamePauseListening());
    }

    private void StopGamePauseChecking()
    {
        this.StopCoroutine(ref _gamePauseListener);
    }

    private void StartTimeScaleChecking()
    {
        if (!useTimeScaleListening) return;
        this.StopCoroutine(ref _timeScaleListener);
        this.StartCoroutine(ref _timeScaleListener, TimeScaleListening());
    }

    private void StopTimeScaleChecking()
    {
        this.StopCoroutine(ref _timeScaleListener);
    }

    /// <summary>
    /// Does nothing before Init or while the GameObject is inactive, since coroutines cannot start
    /// on an inactive object. When paused, it resumes the paused sources instead of starting a new
    /// one.
    /// </summary>
    public virtual void Play()
    {
        if (!_isInitialized)
            return;

        this.StopCoroutine(ref _fadeIn);
        this.StopCoroutine(ref _fadeOut);

        if (!gameObject.activeInHierarchy)
            return;

        //reset volume if an fadein was stopped
        _volumeFade = 1.0f;
        Volume = _volumeLocal;

        if (!isPaused)
        {
            AudioSource source = GetSourceNotPlaying();
            _lastPlay = source;
            source.clip = audioClip;
            // Negative pitch plays backwards, so the source starts at the clip end.
            source.time = (Pitch < 0.0f) ? audioClip.length : 0.0f;
            // Base volume is looked up by clip name on every fresh play, replacing any earlier
            // BaseVolume.
            if (!String.IsNullOrEmpty(audioClip.name))
                BaseVolume = AudioDataBase.GetVolumeOf(audioClip.name);
            source.Play();
            StartGamePauseChecking();
            StartTimeScaleChecking();
        }
        else
        {
            _isPaused = false;
            lock (_sources)
            {
                foreach (AudioSource source in _sources)
                {
                    // Only sources that are idle at a nonzero position are restarted.
                    if (!source.isPlaying && source.time > 0.0f)
                        source.Play();
                }
            }
        }
    }

    /// <summary>
    /// Raises _volumeFade toward 1 once per frame by elapsed time over duration, then pins it at 1
    /// and calls onFinished. For a 2 s fade at 60 frames per second each step adds about 0.0083,
    /// taking about 120 frames. It freezes while paused, uses unscaled time when time-scale
    /// listening is off, and stops early if playback stops.
    /// </summary>
    private IEnumerator FadeIn(Single duration, Action onFinished)
    {
        // Waits one frame before the first step.
        yield return null;
        while (_volumeFade < 1.0f)
        {
            if (isStopped)
                break;
            if (isPaused)
            {
                yield return null;
                continue;
            }
            if (useTimeScaleListening)
                _volumeFade += Time.deltaTime / duration;
            else
                _volumeFade += Time.unscaledDeltaTime / duration;
            Volume = _volumeLocal;
            yield return null;
        }
        _volumeFade = 1.0f;
        Volume = _volumeLocal;
        if (onFinished != null)
            onFinished.Invoke();
    }

    public void Play(Single fadeInDuration)
    {
        if (!_isInitialized)
            return;
        Play();
        // Play resets _volumeFade to 1, so it is set to 0 only after that call; the fade-in then
        // raises it.
        this._volumeFade = 0.0f;
        this.Volume = this._volumeLocal;
        this.StopCoroutine(ref _fadeOut);
        this.StopCoroutine(ref _fadeIn);
        this.StartCoroutine(ref _fadeIn, FadeIn(fadeInDuration, null));
    }

    /// <summary>
    /// Halts fades, listeners and all sources, and clears the pause flag. If a PoolInterface sits
    /// on an active object, the object is despawned, so a sound spawned by the static Play goes
    /// back to its pool when stopped.
    /// </summary>
    public void Stop()
    {
        if (!_isInitialized)
            return;

        this.StopCoroutine(ref _fadeIn);
        this.StopCoroutine(ref _fadeOut);

        _isPaused = false;

        lock (_sources)
        {
            foreach (AudioSource source in _sources)
                source.Stop();
        }
        StopGamePauseChecking();
        StopTimeScaleChecking();

        PoolInterface poolInterface = GetComponent<PoolInterface>();
        if ((poolInterface == null) || !poolInterface.gameObject.activeSelf)
            return;
        PoolInterface.Despawn(poolInterface);
    }

    /// <summary>
    /// Mirror of FadeIn that lowers _volumeFade to 0 before calling onFinished.
    /// </summary>
    private IEnumerator FadeOut(Single duration, Action onFinished)
    {
        yield return null;
        while (_volumeFade > 0.0f)
        {
            if (isStopped)
                break;
            if (isPaused)
            {
                yield return null;
                continue;
            }
            if (useTimeScaleListening)
                _volumeFade -= Time.deltaTime / duration;
            else
                _volumeFade -= Time.unscaledDeltaTime / duration;
            Volume = _volumeLocal;
            yield return null;
        }
        _volumeFade = 0.0f;
        Volume = _volumeLocal;
        if (onFinished != null)
            onFinished.Invoke();
    }

    /// <summary>
    /// Durations of 0 or less stop at once; otherwise the fade-out calls Stop when it reaches 0.
    /// </summary>
    public void Stop(Single fadeOutDuration)
    {
        if (!_isInitialized)
            return;
        if (fadeOutDuration <= 0)
        {
            Stop();
            return;
        }
        this.StopCoroutine(ref _fadeIn);
        this.StopCoroutine(ref _fadeOut);
        this.StartCoroutine(ref _fadeOut, FadeOut(fadeOutDuration, Stop));
    }

    /// <summary>
    /// Pausing keeps each source's position, which the paused branch of Play resumes from.
    /// </summary>
    public void Pause()
    {
        if (!_isInitialized)
            return;
        _isPaused = true;
        lock (_sources)
        {
            foreach (AudioSource source in _sources)
                source.Pause();
        }
    }

    /// <summary>
    /// Paused counts as not playing; a destroyed source in the list ends the scan with false.
    /// </summary>
    public Boolean isPlaying
    {
        get
        {
            if (!_isInitialized)
                return false;
            if (isPaused)
                return false;
            lock (_sources)
            {
                foreach (AudioSource source in _sources)
                {
                    if (source == null)
                        return false;
                    if (source.clip != null && source.isPlaying)
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Paused counts as neither playing nor stopped, so fades keep waiting instead of breaking out.
    /// </summary>
    public Boolean isStopped
    {
        get
        {
            if (!_isInitialized)
                return true;
            if (isPaused)
                return false;
            lock (_sources)
            {
                foreach (AudioSource source in _sources)
                {
                    if (source == null)
                        return true;
                    if (source.clip != null && source.isPlaying)
                        return false;
                }
            }
            return true;
        }
    }

    public Boolean isPaused
    {
        get
        {
            return _isPaused;
        }
    }

    #endregion


    #region Virtual methods.

    /// <summary>
    /// Runs once. It stops the attached AudioSource and records its authored pitch and volume.
    /// Pooling stays on only when the GameObject holds just the Transform, the AudioSource and this
    /// component and has no children, because Instantiate clones the whole GameObject. In pool mode
    /// the clone loses its AudioSourceExtended, becomes the child template _original, and
    /// _preloadAmount sources are made from it; otherwise _mainSource is the only source.
    /// </summary>
    public virtual void Init()
    {
        if (_isInitialized)
            return;
        _mainSource = GetComponent<AudioSource>();
        _mainSource.Stop();
        _identPitch = _mainSource.pitch;
        _identVolume = _mainSource.volume;

        //Check for our data:
        Boolean hasOtherComponents = false;
        Boolean hasOtherTransforms = false;
        Component[] components = GetComponents<Component>();
        foreach (Component comp in components)
        {
            if (comp == this.transform)
                continue;
            if (comp == _mainSource)
                continue;
            if (comp == this)
                continue;
            hasOtherComponents = true;
            break;
        }
        // Checked before _original is parented, so the template child does not count.
        if (transform.childCount > 0)
            hasOtherTransforms = true;
        _createPool = _createPool &&
                      !hasOtherComponents &&
                      !hasOtherTransforms;
        _sources = new List<AudioSource>();

        if (_createPool)
        {
            _original = Instantiate(_mainSource);
            _original.Stop();
            AudioSourceExtended ase = _original.GetComponent<AudioSourceExtended>();
            ase.enabled = false;
            // DestroyImmediate removes the component at once, so later clones of _original do not
            // copy it.
            DestroyImmediate(ase);
            Transform originalT = _original.transform;
            originalT.parent = this.transform;
            originalT.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            originalT.localRotation = Quaternion.identity;
            originalT.name = String.Format("AudioSource_Original", _sources.Count);
            originalT.SetAsLastSibling();
            for (Int32 i = 0; i < _preloadAmount; i++)
                CreateSource();
        }
        else
        {
            _sources.Add(_mainSource);
        }
        _isInitialized = true;
    }

    #endregion


    #region Interface methods.

    /// <summary>
    /// Hook called at the end of Set; it is empty here.
    /// </summary>
    protected virtual void UpdateState() { }

    #endregion


    #region Virtual methods for partial replacing.

    /// <summary>
    /// In fade mode only the game-pause factor changes: with volumeCoefOnFade 0.15, the output
    /// drops to 0.15 of its full value and playback continues. Otherwise a game pause pauses
    /// playing sources, and an unpause resumes them through the paused branch of Play.
    /// </summary>
    protected virtual void OnGamePauseChanged(Boolean isActive)
    {
        if (fadeOnGamePause)
        {
            _volumeOffCoefficient = isActive ? volumeCoefOnFade : 1.0f;
            Volume = _volumeLocal;
            return;
        }
        if (isActive && isPlaying)
        {
            Pause();
            return;
        }
        if (!isActive && isPaused)
        {
            Play();
            return;
        }
    }

    /// <summary>
    /// Applies the current state once at start, so a sound started during a game pause reacts at
    /// once; after that it polls every frame and reports only changes.
    /// </summary>
    private IEnumerator GamePauseListening()
    {
        Boolean prevVal = GamePause.IsActive();
        Boolean newVal = prevVal;
        OnGamePauseChanged(prevVal);
        while (true)
        {
            newVal = GamePause.IsActive();
            if (prevVal != newVal)
            {
                OnGamePauseChanged(newVal);
                prevVal = newVal;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Recomputes the pitch product for the new time scale; it runs only when useTimeScaleListening
    /// is set, since the listener starts only then.
    /// </summary>
    protected virtual void OnTimeScaleChanged(Single prevTimeScale, Single newTimeScale)
    {
        Single newPitch = _identPitch * _pitch * Time.timeScale;
        lock (_sources)
        {
            foreach (AudioSource source in _sources)
                source.pitch = newPitch;
        }
    }

    /// <summary>
    /// Same polling pattern as GamePauseListening, applied to Time.timeScale.
    /// </summary>
    private IEnumerator TimeScaleListening()
    {
        Single prevVal = Time.timeScale;
        Single newVal = prevVal;
        OnTimeScaleChanged(prevVal, newVal);
        while (true)
        {
            newVal = Time.timeScale;
            if (prevVal != newVal)
            {
                OnTimeScaleChanged(prevVal, newVal);
                prevVal = newVal;
            }
            yield return null;
        }
    }

    #endregion


    #region Unity methods.

    private void Start()
    {
        // _started keeps OnEnable, which Unity calls before Start on first activation, from
        // playing before Init.
        _started = true;

        Init();

        if (_mainSource.playOnAwake)
        {
            Play();
        }
    }

    private void OnEnable()
    {
        if (!_started)
            return;

        // When the object is enabled again later, a playOnAwake sound restarts.
        if (_mainSource.playOnAwake)
            Play();
    }

    private void OnDisable()
    {
        // Stop also ends the listener and fade coroutines and may despawn the object.
        if (!isPlaying)
            return;
        Stop();
    }

    /// <summary>
    /// Applies the same pause and resume handling as a non-fading game pause, driven by the
    /// application pause state.
    /// </summary>
    private void OnApplicationPause(Boolean appPauseStatus)
    {
        if (appPauseStatus && isPlaying)
        {
            Pause();
            return;
        }
        if (!appPauseStatus && isPaused)
        {
            Play();
            return;
        }
    }

    #endregion
}
