using UnityEngine;

namespace Game
{
    /// <summary>
    /// One entry of the profiles list: shows the player's name. A click selects it: the caption
    /// turns inactive until another one is selected, and the list hears the name.
    /// </summary>
    public class UI_ProfileCaption : UI_Element, IDataApplyable<string>
    {
        public UILabel labelName;
        public UI_ProfilesList.OnProfileSelectedDelegate onProfileSelectedCallback = null;

        public string data { get; private set; }

        /// <summary>
        /// The player's name, shown as it is (not a text key).
        /// </summary>
        public string Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
                labelName.text = data;
            }
        }

        protected override void InitHandler() { }
        protected override void OpenHandler() { }
        protected override void CloseHandler() { }
        protected override void SetActiveHandler(bool active) { }

        protected override void OnClickHandler()
        {
            SetActive(false);

            if (onProfileSelectedCallback != null)
                onProfileSelectedCallback.Invoke(data);
        }

        protected override void OnHoverHandler(bool isOver) { }
    }
}
