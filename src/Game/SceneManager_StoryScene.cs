/*
 * Holds a story scene open until EndScene is called. SceneWorkFlow polls the close flag once per
 * frame and returns once it is set, and the other handlers do nothing. The Final subclass differs
 * only in reporting SceneType.StorySceneFinal.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
    public class SceneManager_StoryScene : SceneManager
    {
        bool _needClose = false;

        public void EndScene()
        {
            CloseScene();
        }

        void CloseScene()
        {
            _needClose = true;
        }

        protected override void InitHandler()
        {

        }

        protected override void CleanupHandler()
        {

        }

        protected override void ScenePreprocessHandler()
        {
        }

        protected override void ScenePostprocessHandler()
        {
            
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return (SceneType.StoryScene);
        }

        protected override void SetStateHandler(GameState state, Action[] actions, object[] args)
        {
            
        }

        /// <summary>
        /// Returning from this loop ends the scene's workflow.
        /// </summary>
        protected override IEnumerator SceneWorkFlow()
        {
            while(_needClose == false)
                yield return null;
        }
    }

    public class SceneManager_StoryScene_Final : SceneManager_StoryScene 
    {
        protected override SceneType GetSceneTypeHandler()
        {
            return (SceneType.StorySceneFinal);
        }
    }
}
