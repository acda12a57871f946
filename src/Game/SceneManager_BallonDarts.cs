using UnityEngine;

namespace Game
{
/// <summary>
/// Balloon darts mini-game: the parents of the spawned balloons and papers.
/// </summary>
public class SceneManager_BallonDarts : SceneManager_MiniGames
{
	public GameObject ballonObj;
	public GameObject paperObj;
}
}
