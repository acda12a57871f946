/*
 * Shows a chapter caption string: setting Data stores the value and writes it straight into
 * label_caption, and initialization caches the current HUD cast to HUD_StartScene, which is null
 * when the active HUD is of another type.
 */
using UnityEngine;

namespace Game
{

    public class UI_ChapterCaption : UI_Element, IDataApplyable<string>
    {
        public UILabel label_caption;

        private HUD_StartScene hud;
        private string _labelKey = string.Empty;

        public string data { get; private set; }

        public string Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
                _labelKey = $"{data}";
                // label_caption must be assigned before Data is first set, because the setter
                // calls it with no null check.
                label_caption.SetText(_labelKey);
            }
        }

        protected override void InitHandler()
        {
            hud = UI_HUD.current as HUD_StartScene;
        }

        protected override void OpenHandler() { }
        protected override void CloseHandler() { }
        protected override void SetActiveHandler(bool active) { }
        protected override void OnClickHandler() { }
        protected override void OnHoverHandler(bool isOver) { }
    }
}
