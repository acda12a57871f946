/*
 * Holds the player's display and audio settings as XML-serializable classes and pushes them to the
 * engine. ScreenConfig starts from the current desktop resolution in fullscreen, and Apply sets
 * the screen mode, then broadcasts the new width, height and refresh rate over Messenger.
 * SoundConfig starts every volume at 1 and clamps each volume before handing it to AudioManager.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Game
{
	[Serializable]
	[XmlRoot("ScreenParameters")]
	public class ScreenConfig 
	{
		[XmlElement("Width")]
		public int width;
		[XmlElement("Height")]
		public int height;
		[XmlElement("RefreshRate")]
		public int refreshRate;

		[XmlElement("Windowed")]
		public bool isWindowed;
		
		public ScreenConfig()
		{
			Resolution cr = Screen.currentResolution;
			this.width = cr.width;
			this.height = cr.height;
			this.refreshRate = cr.refreshRate;
			
			this.isWindowed = false;
		}

		/// <summary>
		/// Exact match on all three of width, height and refresh rate.
		/// </summary>
		public bool CheckResolution(Resolution resolution)
		{
			return (width == resolution.width && height == resolution.height && refreshRate == resolution.refreshRate);
		}
		public void SetResolution(Resolution resolution)
		{
			this.width = resolution.width;
			this.height = resolution.height;
			this.refreshRate = resolution.refreshRate;
		}
		public void SetResolution(int width, int height, int refreshRate)
		{
			this.width = width;
			this.height = height;
			this.refreshRate = refreshRate;
		}
		public void Apply()
		{
			// The engine takes a fullscreen flag, hence the negation of isWindowed.
			Screen.SetResolution(this.width, this.height, !this.isWindowed, this.refreshRate);
			Messenger.Broadcast<int, int, int>(GameEvent.OnChangeResolution.ToString(), this.width, this.height, this.refreshRate);
		}
	}

	[Serializable]
	[XmlRoot("SoundParameters")]
	public class SoundConfig 
	{
		[XmlElement("MasterVolume")]
		public float masterVolume;
		[XmlElement("SFXVolume")]
		public float sfxVolume;
		[XmlElement("MusicVolume")]
		public float musicVolume;
		
		public SoundConfig()
		{
			this.masterVolume = 1.0f;
			this.sfxVolume = 1.0f;
			this.musicVolume = 1.0f;
		}

		public void ApplyMaster()
		{
			// Clamping writes back into the field, so a stored 1.3 becomes 1 and a negative value
			// becomes 0 before AudioManager sees it.
			this.masterVolume = Mathf.Clamp01(this.masterVolume);
			AudioManager.MasterVolume = this.masterVolume;
		}
		public void ApplySfx()
		{
			this.sfxVolume = Mathf.Clamp01(this.sfxVolume);
			AudioManager.SfxVolume = this.sfxVolume;
		}
		public void ApplyMusic()
		{
			this.musicVolume = Mathf.Clamp01(this.musicVolume);
			AudioManager.MusicVolume = this.musicVolume;
		}

		public void ApplyAll()
		{
			ApplyMaster();
			ApplySfx();
			ApplyMusic();
		}
	}
}
