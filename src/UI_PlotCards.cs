using System;
using UnityEngine;

/// <summary>
/// The outcome cards of Menu_PlotCards: a photo with a caption per card. On a second show the
/// previous last card stays in oldCard while the new last card comes in; its caption switches to the
/// new text at SetLastCardText.
/// </summary>
public class UI_PlotCards : MonoBehaviour {
    [Serializable]
    public class Card {
        public GameObject root;
        public UISprite photo;
        public UILabel caption;
    }

    /// <summary>
    /// Card slots in order; slots beyond the data are hidden.
    /// </summary>
    public Card[] cards = new Card[0];
    public Card oldCard = null;

    private SpriteDrawData _lastCard = null;

    /// <summary>
    /// Shows the cards. With secondTime the last slot gets the new photo, keeps its caption until
    /// SetLastCardText, and oldCard shows the last card of the previous show.
    /// </summary>
    public void SetCards(SpriteDrawData[] data, bool secondTime = false) {
        int count = data != null ? data.Length : 0;
        SpriteDrawData previousLast = _lastCard;

        for (int i = 0; i < cards.Length; ++i) {
            bool shown = i < count;
            cards[i].root.SetActive(shown);
            if (!shown) {
                continue;
            }

            bool keepCaption = secondTime && i == count - 1 && previousLast != null;
            SetCard(cards[i], data[i], !keepCaption);
        }

        bool showOld = secondTime && previousLast != null && oldCard != null;
        if (oldCard != null) {
            oldCard.root.SetActive(showOld);
        }
        if (showOld) {
            SetCard(oldCard, previousLast, true);
        }

        _lastCard = count > 0 ? data[count - 1] : null;
    }

    public void SetLastCardText() {
        for (int i = cards.Length - 1; i >= 0; --i) {
            if (cards[i].root.activeSelf) {
                SetCaption(cards[i], _lastCard);
                return;
            }
        }
    }

    /// <summary>
    /// For showing the cards again as they are: only the previous card is hidden.
    /// </summary>
    public void DisableOldCards() {
        if (oldCard != null) {
            oldCard.root.SetActive(false);
        }
    }

    private static void SetCard(Card card, SpriteDrawData data, bool withCaption) {
        card.photo.atlas = GUIResources.GetAtlas(data.atlasName);
        card.photo.spriteName = data.spriteName;
        if (withCaption) {
            SetCaption(card, data);
        }
    }

    /// <summary>
    /// The caption key is the sprite name with the loaded scene as prefix, as in the diary.
    /// </summary>
    private static void SetCaption(Card card, SpriteDrawData data) {
        if (card.caption != null && data != null) {
            card.caption.SetText(Game.GameManager.MakeKey_UseLoadedSceneAsPrefix(data.spriteName));
        }
    }
}
