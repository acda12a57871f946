/*
 * Holds a named string entry as a serializable pair; one constructor copies both fields from
 * another instance, the other sets them directly.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// Class for storing world state.
/// </summary>
[Serializable]
public class TM_WealthData
{
    public string keyName;
    public string value;

    public TM_WealthData(TM_WealthData other)
    {
        this.keyName = other.keyName;
        this.value = other.value;
    }

    public TM_WealthData(string keyName, string value)
    {
        this.keyName = keyName;
        this.value = value;
    }
}
