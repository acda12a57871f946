using UnityEngine;
using System;
using UsefulBase;
using UsefulBase.SerializationBase;
using System.Xml.Serialization;


namespace Game
{
    /// <summary>
    /// Game configuration.
    /// </summary>
    [Serializable, XmlRoot("Settings")]
    public class GameConfig
    {
        #region Variables

        /// <summary>
        /// Screen settings.
        /// </summary>
        [XmlElement("Screen")]
        public ScreenConfig screen;

        /// <summary>
        /// Sound settings.
        /// </summary>
        [XmlElement("Sound")]
        public SoundConfig sound;

        /// <summary>
        /// Language.
        /// </summary>
        [XmlElement("Language")]
        public string language;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Game.GameConfig"/> class.
        /// </summary>
        public GameConfig()
        {
            screen = new ScreenConfig();
            sound = new SoundConfig();
            // Defaults to the device language name, so a fresh config follows the system setting
            // until the player changes it.
            language = Application.systemLanguage.ToString();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applys the all.
        /// </summary>
        public void ApplyAll()
        {
            // Applies screen and sound first, then the language; the language is read back so the
            // stored value matches whatever TextInterface actually accepted.
            screen.Apply();
            sound.ApplyAll();
            TextInterface.language = language;
            language = TextInterface.language;
        }

        #endregion
    }
}
