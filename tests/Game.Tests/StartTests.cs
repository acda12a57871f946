/*
 * Boots the game two ways and checks the result: the full start stops at its Steam check and asks
 * the engine host to quit, while the path behind that check brings up every subsystem with the
 * player's data.
 */
using System.IO;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheStartQuitsAtTheSteamCheck()
		{
			Boot.Start<GameManager>();

			Assert.True(EngineHost.QuitRequested);
			// No GUI root exists, so the quit comes before the GUI is built.
			Assert.Null(GUIManager.guiRoot);
		}

		[Fact]
		public void BehindTheCheckTheBootStartsEverySubsystem()
		{
			BehindCheckGameManager gameManager = Boot.BehindCheck(Boot.PlayerData());

			Assert.False(EngineHost.QuitRequested);
			Assert.Equal(GameManager.CurrentSceneType.MainMenu, GameManager.currentSceneType);
			Assert.Equal("Ann", ProfileManager.CurrentPlayerName);
			Assert.Equal("English", TextInterface.language);
			Assert.Equal("OK", TextInterface.Get("DlgWnd_OK"));
			// The ordered scene list holds these two names, and the second scene carries global id
			// 1.
			Assert.Equal(new[] { "Chapter1_FindObjects", "Chapter1_MiniGame" }, System.Array.ConvertAll(gameManager.scenes.ScenesOrdered, s => s.name));
			Assert.Equal(1, gameManager.scenes.ScenesOrdered[1].GlobalId);
			Assert.NotNull(GUIManager.guiRoot);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
