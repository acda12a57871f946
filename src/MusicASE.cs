/*
 * An AudioSourceExtended for music that always plays through its own AudioSource without a pool
 * and scales its volume by a music-wide static coefficient. It also builds a text dump of its
 * volume and pitch factors for debugging.
 */
using UnityEngine;
using System;

public class MusicASE : AudioSourceExtended
{
    public static Single musicVolumeCoefGlobal = 1.0f;

    public override void Init()
    {
        // Turning the pool off before base Init leaves _mainSource alone in _sources, so playback
        // uses the attached AudioSource itself.
        _createPool = false;
        base.Init();
    }

    /// <summary>
    /// Reads _mainSource, so it can be used only after Init.
    /// </summary>
    public String DebugString
    {
        get
        {
            String result = String.Empty;
            result += "Volume coefficients:\n";
            result += "    _identVolume=" + _identVolume + "\n";
            result += "    _volumeLocal=" + _volumeLocal + "\n";
            result += "    _volumeFade=" + _volumeFade + "\n";
            result += "    _volumeOffCoefficient=" + _volumeOffCoefficient + "\n";
            result += "    _identPitch=" + _identPitch + "\n";
            result += "    _pitch=" + _pitch + "\n";
            result += "Source:\n";
            result += "    _mainSource_name=" + _mainSource.name + "\n";
            result += "    _mainSource_clip=" + _mainSource.clip + "\n";
            result += "    _mainSource_volume=" + _mainSource.volume + "\n";
            result += "    _mainSource_pitch=" + _mainSource.pitch + "\n";
            result += "    _mainSource_isPlaying=" + _mainSource.isPlaying + "\n";
            return result;
        }
    }
    
    /// <summary>
    /// Uses musicVolumeCoefGlobal in place of volumeCoefGlobal regardless of useGlobalVolume.
    /// Before Init it only stores the local value, which Play applies later.
    /// </summary>
    public override Single Volume
    {
        get
        {
            return _volumeLocal;
        }
        set
        {
            _volumeLocal = value;
            if (_isInitialized)
            {
                Single totalVolume = _baseVolume * _identVolume * _volumeLocal * _volumeFade * _volumeOffCoefficient * musicVolumeCoefGlobal;
                lock (_sources)
                {
                    foreach (var source in _sources)
                        source.volume = totalVolume;
                }
            }
        }
    }
}
