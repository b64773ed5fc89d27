/*
 * Load uses each property's current value as the fallback for its PlayerPrefs key. Calling it on a
 * fresh instance therefore keeps the initializer defaults for anything never saved. Save writes
 * the same fields and flushes PlayerPrefs. Times are stored as tick counts in invariant-culture
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Game.Managers;
using Garmerel.Extension;
using UnityEngine;

namespace Game.User
{
    /// <summary>
    /// The player's profile and settings. Nickname, skin, settings and popup times are kept in
    /// PlayerPrefs by Save and read back by Load; the rest comes from the server each session.
    /// Currency, rating and the daily quests flag raise their EventManager events when set.
    /// </summary>
    public class LocalData
    {
        /// <summary>
        /// PlayerPrefs keys. Renaming one makes Load miss the value saved under the old key and
        /// fall back to the default.
        /// </summary>
        private const string NICKNAME = "nickname";
        private const string CURRENT_SKIN = "currentSkin";
        private const string SKIN_COLOR = "skinColor";
        private const string MUSIC_ENABLE = "music_enable";
        private const string SOUND_ENABLE = "sound_enable";
        private const string HIGH_QUALITY = "high_quality";
        private const string AD_POPUP_SHOW_TIME = "ad_popup_show_time";
        private const string RATE_POPUP_SHOW_TIME = "rate_popup_show_time";

        /// <summary>
        /// Created on first access to Instance. Nothing resets it, so the same object lasts for the
        /// whole run.
        /// </summary>
        private static LocalData _instance;

        private int _softCurrency;
        private float _rating;
        private bool _dailyQuestsAvailable;

        public static LocalData Instance
        {
            get { return _instance ?? (_instance = new LocalData()); }
        }

        public string Nickname { get; set; } = string.Empty;
        public int CurrentSkin { get; set; }
        public Color SkinColor { get; set; } = Color.red;
        public bool MusicEnable { get; set; } = true;
        public bool SoundEnable { get; set; } = true;
        public bool HighQuality { get; set; } = true;
        /// <summary>
        /// Saved as its number, so reordering EControlsMode changes what a saved setting loads as:
        /// 0 is SplitScreen, 1 is Swipe and 2 is MultiTouch.
        /// </summary>
        public EControlsMode ControlsMode { get; set; } = EControlsMode.MultiTouch;
        public DateTime AdPopupShowTime { get; set; }
        public DateTime RatePopupShowTime { get; set; }

        /// <summary>
        /// Filled from server replies; Load and Save leave these untouched.
        /// </summary>
        public int SessionAmount { get; set; }
        public List<int> Skins { get; set; } = new List<int>();
        public DateTime NextQuestTime { get; set; }
        public DateTime ArenaLifeTime { get; set; }
        public int LastGameLeaderboardPosition { get; set; }
        public int LastGameSessionId { get; set; }

        public int SoftCurrency
        {
            get { return _softCurrency; }
            set
            {
                // The event is raised on every set, including a set to the same value.
                _softCurrency = value;
                EventManager.Instance.CallOnSoftCurrencyChanged(value);
            }
        }

        public float Rating
        {
            get { return _rating; }
            set
            {
                _rating = value;
                EventManager.Instance.CallOnRatingChanged(value);
            }
        }

        public bool DailyQuestsAvailable
        {
            get { return _dailyQuestsAvailable; }
            set
            {
                _dailyQuestsAvailable = value;
                EventManager.Instance.CallOnDailyQuestsFlagChanged(value);
            }
        }

        public void Load()
        {
            Nickname = PlayerPrefs.GetString(NICKNAME, Nickname);
            CurrentSkin = PlayerPrefs.GetInt(CURRENT_SKIN, CurrentSkin);
            Color32 color;
            // A missing key yields an empty string. If HexToColor rejects the string, SkinColor
            // keeps its current value.
            if (ColorPF.HexToColor(PlayerPrefs.GetString(SKIN_COLOR, string.Empty), out color))
            {
                SkinColor = color;
            }
            // Booleans are stored as 1 or 0, and any nonzero stored value reads as true.
            MusicEnable = PlayerPrefs.GetInt(MUSIC_ENABLE, MusicEnable ? 1 : 0) != 0;
            SoundEnable = PlayerPrefs.GetInt(SOUND_ENABLE, SoundEnable ? 1 : 0) != 0;
            HighQuality = PlayerPrefs.GetInt(HIGH_QUALITY, HighQuality ? 1 : 0) != 0;
            ControlsMode = (EControlsMode)PlayerPrefs.GetInt(Garmerel.Const.Settings.CONTROLS_MODE, (int)ControlsMode);
            AdPopupShowTime = LoadTime(AD_POPUP_SHOW_TIME, AdPopupShowTime);
            RatePopupShowTime = LoadTime(RATE_POPUP_SHOW_TIME, RatePopupShowTime);
        }

        public void Save()
        {
            PlayerPrefs.SetString(NICKNAME, Nickname);
            PlayerPrefs.SetInt(CURRENT_SKIN, CurrentSkin);
            PlayerPrefs.SetString(SKIN_COLOR, ColorPF.ToHex(SkinColor));
            PlayerPrefs.SetInt(MUSIC_ENABLE, MusicEnable ? 1 : 0);
            PlayerPrefs.SetInt(SOUND_ENABLE, SoundEnable ? 1 : 0);
            PlayerPrefs.SetInt(HIGH_QUALITY, HighQuality ? 1 : 0);
            PlayerPrefs.SetInt(Garmerel.Const.Settings.CONTROLS_MODE, (int)ControlsMode);
            // Stored as the Ticks count in invariant culture. An unset time, DateTime.MinValue, is
            // written as "0" and loads back unchanged.
            PlayerPrefs.SetString(AD_POPUP_SHOW_TIME, AdPopupShowTime.Ticks.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(RATE_POPUP_SHOW_TIME, RatePopupShowTime.Ticks.ToString(CultureInfo.InvariantCulture));
            // Flushes all the set keys to storage at once.
            PlayerPrefs.Save();
        }

        private static DateTime LoadTime(string key, DateTime defaultValue)
        {
            long ticks;
            // A missing or non-numeric string falls back to defaultValue. A parsed count outside
            // the DateTime range makes the constructor throw ArgumentOutOfRangeException.
            return long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
                ? new DateTime(ticks)
                : defaultValue;
        }
    }
}
