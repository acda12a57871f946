/*
 * Story HUD variant with no behaviour of its own beyond HUD_StoryScene.
 */
using UnityEngine;
using Game;

public class HUD_StoryScene_Final : HUD_StoryScene
{
}
