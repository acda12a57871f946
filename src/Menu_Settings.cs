/*
 * Settings menu for sound-effect volume, music volume and windowed mode, writing each change to
 * the profile config at once so it takes effect live. On open it takes a snapshot of the current
 * values and loads them into the widgets. OK saves the config and closes, while Cancel restores
 * the snapshot before closing. Outside the main menu, music changes are previewed through
 * musicSource, which fades in when a drag starts and out when it ends. Callbacks on the OK and
 * Cancel delegates run before the save or restore.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;
using UsefulBase;

public class Menu_Settings : UI_Menu {
    public float musicFadeTime = 0.5F;

    public UILabel sfxLabel = null;
    public SliderAudioVolume sfxSlider = null;
    public AudioSourceExtended sfxSource = null;

    public UILabel musicLabel = null;
    public SliderAudioVolume musicSlider = null;
    public AudioSourceExtended musicSource = null;

    public UILabel windowedToggleLabel = null;
    public UIToggle windowedToggle = null;

    public UI_Button okBtn = null;

    public UI_Button cancelBtn = null;

    /// <summary>
    /// Values captured on open, which Restore reverts to on Cancel.
    /// </summary>
    private float _sfxVolume = 0F;


    private float _musicVolume = 0F;

    private bool _windowed = true;

    /// <summary>
    /// These start false so change events raised before the first open are ignored; once set on
    /// open they stay true.
    /// </summary>
    private bool _sfxChangeCanApply = false;

    private bool _musicChangeCanApply = false;

    private bool _windowedChangeCanApply = false;
    public UI_Button.OnClickDelegate onClickOkCallback = null;
    public UI_Button.OnClickDelegate onClickCancelCallback = null;

    public void OnSFXChange() {
        // Applied only when the slider differs from the config, which also makes the widget
        // assignments in OpenHandler harmless on later opens.
        if (! _sfxChangeCanApply || ProfileManager.Config.sound.sfxVolume == sfxSlider.value) { return; }
            
        ProfileManager.Config.sound.sfxVolume = sfxSlider.value;
        ProfileManager.Config.sound.ApplySfx();
        // Plays a sample so the new level can be heard, without restarting one already playing.
        if ( ! sfxSource.isPlaying) {
            sfxSource.Play();
        }
    }

    public void OnMusicChange() {
        if ( ! _musicChangeCanApply || ProfileManager.Config.sound.musicVolume == musicSlider.value) { return; }
         
        ProfileManager.Config.sound.musicVolume = musicSlider.value;
        ProfileManager.Config.sound.ApplyMusic();

        // In the main menu only the config changes and the preview source is left alone.
        if (GameManager.currentSceneType == GameManager.CurrentSceneType.MainMenu) { return; }
        musicSource.Volume = musicSlider.value;
    }

    private void OnMusicDragStarted() {
        if (GameManager.currentSceneType == GameManager.CurrentSceneType.MainMenu) { return; }
        musicSource.Stop();
        musicSource.Play(musicFadeTime);
    }

    private void OnMusicDragFinished() {
        if (GameManager.currentSceneType == GameManager.CurrentSceneType.MainMenu) { return; }
        musicSource.Stop(musicFadeTime);
    }

    public void OnWindowedChange() {
        if ( ! _windowedChangeCanApply || ProfileManager.Config.screen.isWindowed == windowedToggle.value) { return; }
            
        ProfileManager.Config.screen.isWindowed = windowedToggle.value;
        ProfileManager.Config.screen.Apply();
    }

    public void OnOkClicked() {
        if (onClickOkCallback != null) {
            onClickOkCallback();
        }
        Game.ProfileManager.SaveGameConfig();
        Close();
    }

    public void OnCancelClicked() {
        if (onClickCancelCallback != null) {
            onClickCancelCallback();
        }
        Restore();
        Close();
    }

    public void Restore() {
        // Each setting is reapplied only when it differs from the snapshot, so an untouched
        // setting makes no apply call.
        if (ProfileManager.Config.sound.sfxVolume != _sfxVolume) {
            ProfileManager.Config.sound.sfxVolume = _sfxVolume;
            ProfileManager.Config.sound.ApplySfx();
        }

        if (ProfileManager.Config.sound.musicVolume != _musicVolume) {
            ProfileManager.Config.sound.musicVolume = _musicVolume;
            ProfileManager.Config.sound.ApplyMusic();
        }

        if (ProfileManager.Config.screen.isWindowed != _windowed) {
            ProfileManager.Config.screen.isWindowed = _windowed;
            ProfileManager.Config.screen.Apply();
        }
    }

    protected override void InitHandler() {
        base.InitHandler();
        sfxSource.Init();
        List<UILabel> labels = new List<UILabel>();
        UtilsBase.GetComponents<UILabel>(okBtn.gameObject, labels, true);
        okBtn.onClickCallback = OnOkClicked;
        labels.Clear();
        UtilsBase.GetComponents<UILabel>(cancelBtn.gameObject, labels, true);
        cancelBtn.onClickCallback = OnCancelClicked;
        // Sfx volume is applied only when a drag ends, while music and the windowed toggle react
        // to every change.
        sfxSlider.onDragFinished += OnSFXChange;
        musicSlider.onDragStarted += OnMusicDragStarted;
        musicSlider.onDragFinished += OnMusicDragFinished;
        musicSlider.onChange.Add(new EventDelegate(OnMusicChange));
        windowedToggle.onChange.Add(new EventDelegate(OnWindowedChange));
    }

    protected override void OpenHandler() {
        base.OpenHandler();

        _sfxVolume = ProfileManager.Config.sound.sfxVolume;
        _musicVolume = ProfileManager.Config.sound.musicVolume;
        _windowed = ProfileManager.Config.screen.isWindowed;

        sfxSlider.value = _sfxVolume;
        musicSlider.value = _musicVolume;
        windowedToggle.value = _windowed;

        // Enabled after the widgets are loaded, so on the first open those assignments cannot
        // write back to the config.
        _sfxChangeCanApply = true;
        _musicChangeCanApply = true;
        _windowedChangeCanApply = true;

        okBtn.Open();
        cancelBtn.Open();
    }


}
