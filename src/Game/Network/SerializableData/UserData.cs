/*
 * Player account snapshot: currency, owned skin ids, rating, lifetime statistics, last match and
 * daily quest progress.
 */
using System;
using UnityEngine.Events;

namespace Game.Network.SerializableData {
	
	[System.Serializable]
	public struct UserData {
	    public int sessionId;
	    public CurrencyData currency;
	    public int[] skins;
	    public float rating;
	    public StatsData statistics;
	    public MatchStatsData lastGame;
	    public DailyQuestsData dailyQuests;
	}
}
