/*
 * Serializable data listing tracks in named groups, each group tied to an AudioSource; every track
 * holds an asset path, two names and a volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrackInfo
{
    public String assetPath = String.Empty;
    public String name = String.Empty;
    public String visibleName = String.Empty;
    public Single volume = 1.0f;
}

[Serializable]
public class TrackInfoGroup
{
    public AudioSource source = null;
    public String name = String.Empty;
    public List<TrackInfo> trackInfos = new List<TrackInfo>();
}

[Serializable]
public class AudioVolumeData
{
    public List<TrackInfoGroup> trackInfoGroups = new List<TrackInfoGroup>();
}
