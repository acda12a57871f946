/*
 * Shows one playable scene as a selectable list item, with a caption text from the scene's name
 * key and a sprite taken from the atlas the scene names. Each ChangeAlphaGO entry fades one
 * attached object between an idle, a focused and a clicked alpha. Hovering over an active caption
 * focuses every entry and leaving it unfocuses them. A click fades every entry to its clicked
 * alpha and then passes the scene to onSceneSelectedCallback.
 */
using System;
using Custom;
using UnityEngine;


namespace Game
{
    public class UI_SceneCaption : UI_Element, IDataApplyable<GameManager.PlayableScene>
    {
        [Serializable]
        public class ChangeAlphaGO
        {
            public GameObject gameObject;
            [Range(0.0f, 1.0f)]
            public float identAlpha;
            [Range(0.0f, 1.0f)]
            public float focusedAlpha;
            [Range(0.0f, 1.0f)]
            public float clickedAlpha;
            public float time = 1.0f;

            public void Init()
            {
                // Applied at once, with no tween, so the object starts at its idle alpha.
                gameObject.SetAlpha(identAlpha);
            }

            public void Focus()
            {
                gameObject.TweenAlpha(focusedAlpha, time);
            }

            public void Unfocus()
            {
                gameObject.TweenAlpha(identAlpha, time);
            }

            public void Clicked()
            {
                gameObject.TweenAlpha(clickedAlpha, time);
            }
        }

        public UILabel labelCaption;
        public UISprite image;
        public Action<GameManager.PlayableScene> onSceneSelectedCallback = null;

        public ChangeAlphaGO[] changeAlphaGO = new ChangeAlphaGO[] {};

        bool _isClicked = false;
        string _labelKey = string.Empty;

        /// <summary>
        /// Read by OnClickHandler; only assigning through Data also refreshes the label and sprite.
        /// </summary>
        public GameManager.PlayableScene data { get; private set; }

        public GameManager.PlayableScene Data
        {
            get { return data;
            }
            set
            {
                data = value;
                // Formatting "{0}" turns the key into its string form before it is handed to the
                // label.
                _labelKey = string.Format("{0}", data.VisibleNameKey);
                labelCaption.SetText(_labelKey);
                // The atlas is looked up by the name stored on the scene, then the sprite is
                // chosen inside it.
                image.atlas = GUIResources.GetAtlas(data.image.atlasName);
                image.spriteName = data.image.spriteName;
            }
        }

        protected override void InitHandler()
        {
            foreach (ChangeAlphaGO go in changeAlphaGO)
                go.Init();
        }

        protected override void OpenHandler()
        {
        }

        protected override void CloseHandler()
        {
            
        }

        protected override void SetActiveHandler(bool active)
        {
            // Only activation resets entries to idle; deactivating leaves them at their current
            // alpha, for example the clicked one.
            if(active)
            {
                foreach(ChangeAlphaGO go in changeAlphaGO)
                    go.Unfocus();
            }
        }

        protected override void OnClickHandler()
        {
            foreach (ChangeAlphaGO go in changeAlphaGO)
                go.Clicked();

            if (onSceneSelectedCallback == null) return;
            onSceneSelectedCallback.Invoke(data);
        }

        protected override void OnHoverHandler(bool isOver)
        {
            // Hover has no effect while the element is inactive.
            if (!IsActive()) return;

            if (isOver)
            {

                foreach (ChangeAlphaGO go in changeAlphaGO)
                    go.Focus();
            }
            else
            {
                foreach (ChangeAlphaGO go in changeAlphaGO)
                    go.Unfocus();
            }
        }
    }
}
