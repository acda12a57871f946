/*
 * Plays a cut-scene made of a base animation, keyed extra animations and audio tracks, an ordered
 * music list, and per-line voice clips. InitHandler wraps the animations, and
 * ScenePreprocessHandler starts the first track and the base animation and hooks the HUD's text
 * callbacks to PlayVoice. When the base animation ends, OnCutsceneEndDelayed and OnCutsceneEnd set
 * _needClose, which ends SceneWorkFlow. Each ResumeAnimation moves the music to the next ordered
 * track. A voice line lowers the music and raises it again once the clip ends.
 */
using System.Collections;
using UnityEngine;


namespace Game
{
    public class SceneManager_CutScene : SceneManager
    {
        #region public enums & types
        [System.Serializable]
        public class AnimInfo
        {
            public Animation anim;
            public AnimationClip clip;
        }
        /// <summary>
        /// The Play/Stop methods search these by key and stop at the first match, so a duplicate
        /// key is never reached.
        /// </summary>
        [System.Serializable]
        public class AnimKeyValue
        {
            public string key;
            public AnimInfo value;
        }
        [System.Serializable]
        public class TrackInfo
        {
            public AudioSourceExtended source;
            public AudioClip clip;
        }
        [System.Serializable]
        public class TrackKeyValue
        {
            public string key;
            public TrackInfo value;
        }
        #endregion

        #region public delegates
        public delegate void DelegateOnCutsceneEnd();
        #endregion

        #region public properties
        /// <summary>
        /// Pitch applied by OnFastForward; ResumeAnimation and OnSkip put it back to 1.
        /// </summary>
        public float fastForwardSpeed = 5f;
        #endregion

        #region public variables
        public AnimInfo baseAnimation;
        /// <summary>
        /// Parallel by index with _addAnimExt, which InitHandler builds from it.
        /// </summary>
        public AnimKeyValue[] additionalAnimations = new AnimKeyValue[0];
        public TrackKeyValue[] additionalTracks = new TrackKeyValue[0];
        /// <summary>
        /// Indexed by _currentTrackId: entry 0 plays on preprocess, and each ResumeAnimation moves
        /// one step until the last.
        /// </summary>
        public AudioClip[] orderedTracks = new AudioClip[0];
        public string[] textKeys = new string[0];

		/// <summary>
		/// Indexed by the value the HUD text callbacks pass; a missing or null entry plays nothing.
		/// </summary>
		public AudioClip[] voice = new AudioClip[0];
		public AudioSourceExtended voiceSource;

		public float delayBeforeEnd = 0f;
		public float delayBeforeMusicFade = 0.3f;
		/// <summary>
		/// Music volume while a voice line plays; it is faded to over musicFadeTime after
		/// delayBeforeMusicFade.
		/// </summary>
		public float musicVolumeOnVoice = 0.7f;
		public float musicFadeTime = 0.4f;

		/// <summary>
		/// Called at most once, because OnCutsceneEnd clears it after invoking it.
		/// </summary>
		public DelegateOnCutsceneEnd onCutsceneEnd = null;
		#endregion

		#region private variables
		Custom.AnimationExt _baseAnimExt;
        Custom.AnimationExt[] _addAnimExt;

        bool isPaused = false;
		int _currentTrackId = 0;
		/// <summary>
		/// Starts at -1 so index 0 plays; a repeated index is ignored, so both HUD callbacks for
		/// one line play it once.
		/// </summary>
		int _lastVoiceIndex = -1;
		/// <summary>
		/// Polled each frame by SceneWorkFlow; setting it ends the scene's work flow.
		/// </summary>
		bool _needClose = false;

		/// <summary>
		/// Waiter name that OnSkip and OnContinue stop to cancel the wait for the voice clip's end.
		/// </summary>
		public const string WAIT_FOR_VOICE_ENDS = "WaitForVoiceEnds";
		#endregion

		#region public API
		public bool IsPaused()
        {
            return this.isPaused;
        }

        public void PauseAnimation()
        {
            this.isPaused = true;
            this._baseAnimExt.SetPause(true);

			(UI_HUD.current as HUD_CutScene).OnAnimationPartFinished();

		}

		/// <summary>
		/// Even when no clip is found, the index is recorded first, so that line will not be
		/// retried.
		/// </summary>
		void PlayVoice(int index)
        {
			if (this._lastVoiceIndex == index)
				return;

			this._lastVoiceIndex = index;
			AudioClip clip = null;
			if (this.voice != null && index < this.voice.Length)
				clip = this.voice[index];

			if (clip == null)
				return;

			this.voiceSource.Play(clip);

			Waiter.Run(this.gameObject, "WaitForDelayBeforeMusicFade", this.delayBeforeMusicFade, GameManager.Time, GameManager.DeltaTime, null, () =>
			{
				Waiter.RunWithInfo(this.gameObject, "WaitWhileMusicFadeIn", this.musicFadeTime, GameManager.Time, GameManager.DeltaTime, (Waiter.TimeInfo ti) =>
				{
					// Fades from 1 down to musicVolumeOnVoice: with 0.7 and 0.4 s, at 0.2 s it
					// gives 1 - 0.3*0.5 = 0.85.
					MusicManager.Volume = Mathf.Clamp01(1f - (1f - this.musicVolumeOnVoice) * ti.timePassed / this.musicFadeTime);
				});
			});
			Waiter.Run(this.gameObject, WAIT_FOR_VOICE_ENDS, clip.length, GameManager.Time, GameManager.DeltaTime, null, () =>
			{
				Waiter.RunWithInfo(this.gameObject, "WaitWhileMusicFadeOut", this.musicFadeTime, GameManager.Time, GameManager.DeltaTime, (Waiter.TimeInfo ti) =>
				{
					// Fades back up from musicVolumeOnVoice to 1 over the same time, once the
					// clip's length has passed.
					MusicManager.Volume = Mathf.Clamp01(this.musicVolumeOnVoice + (1f - this.musicVolumeOnVoice) * ti.timePassed / this.musicFadeTime);
				});
			});
		}

		public void ResumeAnimation()
        {
            this.isPaused = false;
            this._baseAnimExt.SetPause(false);
			this._baseAnimExt.SetPitch(1);
			// Pre-increment plays the next track; with 3 tracks, id 0 goes to 1 and then 2, after
			// which the music is left unchanged.
			if (this.orderedTracks != null && this._currentTrackId < this.orderedTracks.Length - 1)
				MusicManager.Instance.Play(new AudioClip[] { this.orderedTracks[++this._currentTrackId] }, true, 0);
		}

        public void PlayAdditionalAnimation(string key)
        {
            for (int i = 0; i < this.additionalAnimations.Length; i++)
            {
                var element = this.additionalAnimations[i];
                if (element.key == key)
                {
                    Custom.AnimationExt animExt = this._addAnimExt[i];
                    animExt.SetPitch(1);
                    // Restarts the clip from time 0, forward, stopping other clips on that
                    // animation; an unknown key does nothing.
                    animExt.Play(0, Custom.AnimationExt.Mode.StopOthers, element.value.clip, Custom.AnimationExt.Direction.Forward, null, null,
                        GameManager.Time, GameManager.DeltaTime);
                    break;
                }
            }
        }

		public void StopAdditionalAnimation(string key)
		{
			for (int i = 0; i < this.additionalAnimations.Length; i++)
			{
				var element = this.additionalAnimations[i];
				if (element.key == key)
				{
					Custom.AnimationExt animExt = this._addAnimExt[i];
					animExt.SetPitch(1);
					animExt.Stop();
					break;
				}
			}
		}

		void StopAdditionalAnimations()
        {
			for (int i = 0; i < this.additionalAnimations.Length; i++)
			{
				var element = this.additionalAnimations[i];
				Custom.AnimationExt animExt = this._addAnimExt[i];
				animExt.SetPitch(1);
				animExt.Stop();
			}
		}
		
		public void PlayAdditionalTrack(string key)
        {
            for (int i = 0; i < this.additionalTracks.Length; i++)
            {
                var element = this.additionalTracks[i];
                if (element.key == key)
                {
                    element.value.source.Play(element.value.clip);
                    break;
                }
            }
        }

		public void StopAdditionalTrack(string key)
		{
			for (int i = 0; i < this.additionalTracks.Length; i++)
			{
				var element = this.additionalTracks[i];
				if (element.key == key)
				{
					element.value.source.Stop();
					break;
				}
			}
		}

		void StopAdditionalTracks()
        {
			for (int i = 0; i < this.additionalTracks.Length; i++)
			{
				var element = this.additionalTracks[i];
				element.value.source.Stop();
			}
		}

        /// <summary>
        /// Used as the base animation's end callback, with an optional Waiter delay before ending.
        /// </summary>
        void OnCutsceneEndDelayed()
        {
			if (this.delayBeforeEnd > 0)
			{
				Waiter.Run(this.gameObject, "WaitBeforeEndScene", this.delayBeforeEnd, GameManager.Time, GameManager.DeltaTime, null, OnCutsceneEnd);
				return;
			}

			OnCutsceneEnd();
        }

        void OnCutsceneEnd()
        {
            if (this.onCutsceneEnd != null)
            {
                this.onCutsceneEnd();
                this.onCutsceneEnd = null;
            }
			
            CloseScene();
        }

		/// <summary>
		/// Stops the voice, its wait, all extra animations and tracks, and the base animation, then
		/// ends the scene at once.
		/// </summary>
		public void OnSkip()
		{
			voiceSource.Stop();
			Waiter.Stop(gameObject, WAIT_FOR_VOICE_ENDS);
			this.StopAdditionalAnimations();
			this.StopAdditionalTracks();
			this._baseAnimExt.SetPitch(1f);
			this._baseAnimExt.Stop();
			OnCutsceneEnd();
		}

        public void OnContinue()
        {
            // Ignored unless PauseAnimation has paused the cut-scene.
            if (!this.isPaused)
                return;

			Waiter.Stop(gameObject, WAIT_FOR_VOICE_ENDS);
			this.ResumeAnimation();
			voiceSource.Stop();
		}

        public void OnFastForward()
        {
            this._baseAnimExt.SetPitch(this.fastForwardSpeed);
        }

        /// <summary>
        /// Only flags the close; the scene actually ends when SceneWorkFlow sees the flag.
        /// </summary>
        void CloseScene()
        {
			this._needClose = true;
        }
		#endregion


		#region SceneManager
		protected override void InitHandler()
		{
			this.isPaused = false;
			this._baseAnimExt = Custom.AnimationExt.Get(this.baseAnimation.anim.gameObject);
			this._addAnimExt = new Custom.AnimationExt[this.additionalAnimations.Length];
			for (int i = 0; i < this._addAnimExt.Length; i++)
			{
				// Requires every additional animation to have its anim set.
				this._addAnimExt[i] = Custom.AnimationExt.Get(this.additionalAnimations[i].value.anim.gameObject);
			}
		}
		protected override void CleanupHandler()
		{
		}
		protected override void ScenePreprocessHandler()
		{
			if (orderedTracks != null && orderedTracks.Length > 0)
				MusicManager.Instance.Play(new AudioClip[] { this.orderedTracks[this._currentTrackId] }, true, 0);
			this._baseAnimExt.SetPitch(1);
			this._baseAnimExt.Play(0, Custom.AnimationExt.Mode.StopOthers, this.baseAnimation.clip, Custom.AnimationExt.Direction.Forward, null, OnCutsceneEndDelayed,
				GameManager.Time, GameManager.DeltaTime);
			(UI_HUD.current as HUD_CutScene).onPlayTextCallback += this.PlayVoice;
			(UI_HUD.current as HUD_CutScene).onFastForwardTextCallback += this.PlayVoice;
		}
		protected override void ScenePostprocessHandler()
		{
			(UI_HUD.current as HUD_CutScene).onPlayTextCallback -= this.PlayVoice;
			(UI_HUD.current as HUD_CutScene).onFastForwardTextCallback -= this.PlayVoice;
		}
		protected override SceneType GetSceneTypeHandler()
		{
			return SceneType.CutScene;
		}

		protected override void SetStateHandler(GameState state, System.Action[] actions, object[] args)
		{
		}

		/// <summary>
		/// Yields one frame at a time until CloseScene sets the flag.
		/// </summary>
		protected override IEnumerator SceneWorkFlow()
        {
			while (!this._needClose)
				yield return null;
        }
		#endregion
	}
}
