/*
 * Diary menu that shows either a sheet of four photos or a text sheet with an optional picture.
 * Its labels are filled from localisation keys derived from the loaded scene. Menu_Diary.SetData
 * activates exactly one sheet according to DiaryMode and forwards the sprite data to it, and
 * opening and closing play their sound effects.
 */
using UnityEngine;

public class MDiary_Photo : MonoBehaviour {
    public UISprite photo;
    public UILabel label;

    public void SetData(SpriteDrawData data) {
        photo.atlas = GUIResources.GetAtlas(data.atlasName);
        photo.spriteName = data.spriteName;
        // The caption key is the sprite name prefixed with the loaded scene, so captions are
        // looked up per scene.
        UILabelExtensionForTextInterface.SetText(label, Game.GameManager.MakeKey_UseLoadedSceneAsPrefix(data.spriteName), null, null);
    }
}

public class MDiary_PhotoSheet : MonoBehaviour {
    public MDiary_Photo photo1;
    public MDiary_Photo photo2;
    public MDiary_Photo photo3;
    public MDiary_Photo photo4;
    public UILabel text;

    /// <summary>
    /// Needs at least four entries; indexes 0 to 3 go to the four photo slots in order.
    /// </summary>
    public void SetData(SpriteDrawData[] data) {
        photo1.SetData(data[0]);
        photo2.SetData(data[1]);
        photo3.SetData(data[2]);
        photo4.SetData(data[3]);
        UILabelExtensionForTextInterface.SetText(text, Game.GameManager.StoryKey, null, null);
    }
}

public class MDiary_TextSheet : MonoBehaviour {
    public UILabel text;
    public UISprite image;

    public void SetData(SpriteDrawData data) {
        UILabelExtensionForTextInterface.SetText(text, Game.GameManager.StoryKey, null, null);
        // The picture is optional: without an image widget only the story text is set, and null
        // data hides the picture.
        if (image == null) { return; }
        if (data == null) {
            image.gameObject.SetActive(false);
        } else {
            image.gameObject.SetActive(true);
            image.atlas = GUIResources.GetAtlas(data.atlasName);
            image.spriteName = data.spriteName;
        }
    }
}

public class Menu_Diary : UI_Menu {
    [AudioKeySelector]
    public string onOpenSfxKey = string.Empty;
    [AudioKeySelector]
    public string onCloseSfxKey = string.Empty;
    public UILabel questName = null;
    public MDiary_PhotoSheet photoSheet = null;
    public MDiary_TextSheet textSheet = null;

    public void SetData(SpriteDrawData[] data, DiaryMode diaryMode) {
        UILabelExtensionForTextInterface.SetText(questName, Game.GameManager.SceneVisibleNameKey, null, null);
        // Both sheets are toggled so only the one for the current mode stays visible.
        photoSheet.gameObject.SetActive(diaryMode == DiaryMode.Photos);
        textSheet.gameObject.SetActive(diaryMode == DiaryMode.Text);

        if (diaryMode == DiaryMode.Photos) {
            photoSheet.SetData(data);
        } else {
            // Text mode shows only the first sprite; null or empty data gives no picture.
            textSheet.SetData(data != null && data.Length > 0 ? data[0] : null);
        }
    }


    /// <summary>
    /// CurrentProgress and GiveHint are aliases with the values of Photos and Text, so SetData
    /// treats them the same way.
    /// </summary>
    public enum DiaryMode {
        Photos,
        Text,
        CurrentProgress = Photos,
        GiveHint = Text
    }

    protected override void InitHandler() {
        base.InitHandler();

    }

    protected override void OpenHandler() {
        base.OpenHandler();
        AudioSourceExtended.Play(transform.position, onOpenSfxKey);
    }

    protected override void CloseHandler() {
        base.CloseHandler();
        AudioSourceExtended.Play(transform.position, onCloseSfxKey);
    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);

    }

    protected override void OnClickHandler() {
        base.OnClickHandler();
    }

    protected override void OnHoverHandler(bool isOver) {
        base.OnHoverHandler(isOver);
    }

}
