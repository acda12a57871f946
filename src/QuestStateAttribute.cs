using UnityEngine;

/// <summary>
/// Marker attribute with no data of its own.
/// </summary>
public class QuestStateAttribute : PropertyAttribute
{}
