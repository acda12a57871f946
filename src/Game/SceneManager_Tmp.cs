/*
 * Runs a scene that hides the cursor at init and preprocess, reports SceneType.None, and ends its
 * workflow on the frame Escape is released.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
    public class SceneManager_Tmp : SceneManager
    {
        protected override void InitHandler()
        {
            UI_Cursor.enable = false;
        }

        protected override void CleanupHandler()
        {

        }

        protected override void ScenePreprocessHandler()
        {
            UI_Cursor.enable = false;
        }

        protected override void ScenePostprocessHandler()
        {
            
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return (SceneType.None);
        }

        protected override void SetStateHandler(GameState state, Action[] actions, object[] args)
        {
            
        }

        protected override IEnumerator SceneWorkFlow()
        {
            // GetKeyUp is true only on the release frame, so the loop checks once per frame until
            // then.
            while(Input.GetKeyUp(KeyCode.Escape) == false)
                yield return null;
        }
    }
}
