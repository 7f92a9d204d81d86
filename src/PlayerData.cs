using System;
using UnityEngine;

public class PlayerData
{
	/// <summary>
	/// This is the regeneration timer that grants one life per LifeAddTime. CheckLife and AddLife
	/// remove the previous timer before they assign a new one.
	/// </summary>
	private Timer lifeTimer;

	/// <summary>
	/// This timer calls OnInfiniteLifeFinish when InfiniteLifeEndTimeStamp is reached. The
	/// InfiniteLifeEndTimeStamp setter rebuilds it whenever the stored end lies in the future.
	/// </summary>
	private Timer infiniteLifeTimer;

	/// <summary>
	/// CheckLife sets this flag before it schedules regeneration, so later CheckLife calls at 4 or
	/// fewer lives return early and keep the running timer. It is cleared when lives drop from 5 to
	/// 4 and when infinite life ends, which lets the next CheckLife schedule again.
	/// </summary>
	private bool isAutoAddingLife;

	/// <summary>
	/// This field caches the "Level" pref so the getter needs no prefs read. It starts at 1 until
	/// the constructor loads the stored level through the Level setter.
	/// </summary>
	private int level = 1;

	/// <summary>
	/// Most properties in this class wrap one PlayerPrefs key each. A missing key reads as the
	/// default passed to the getter, which is 0 unless the getter says otherwise. Every set writes
	/// straight through to PlayerPrefs and is not cached.
	/// </summary>
	public int SystemTimeChanged
	{
		get
		{
			return PlayerPrefs.GetInt("SystemTimeChanged", 0);
		}
		set
		{
			PlayerPrefs.SetInt("SystemTimeChanged", value);
		}
	}

	public int HalloweenFreeGiftGetState
	{
		get
		{
			return PlayerPrefs.GetInt("HalloweenFreeGiftGetState", 0);
		}
		set
		{
			PlayerPrefs.SetInt("HalloweenFreeGiftGetState", value);
		}
	}

	public int NewPlayerGiftGetted
	{
		get
		{
			return PlayerPrefs.GetInt("NewPlayerGiftGetted", 0);
		}
		set
		{
			PlayerPrefs.SetInt("NewPlayerGiftGetted", value);
		}
	}

	public int PlayLoginTimes
	{
		get
		{
			return PlayerPrefs.GetInt("PlayLoginTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("PlayLoginTimes", value);
		}
	}

	public int DailyPopDisPackageTimes
	{
		get
		{
			return PlayerPrefs.GetInt("DailyPopDisPackageTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DailyPopDisPackageTimes", value);
		}
	}

	public int DailyWatchVideoTimesForAll
	{
		get
		{
			// The stored key is not the same as the property name. Renaming the key would lose
			// values already saved under the old key.
			return PlayerPrefs.GetInt("DailyWatchVideoTimesForAllChanels", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DailyWatchVideoTimesForAllChanels", value);
		}
	}

	public int GetCoinTimesByWatchVideo
	{
		get
		{
			return PlayerPrefs.GetInt("GetCoinTimesByWatchVideo", 0);
		}
		set
		{
			PlayerPrefs.SetInt("GetCoinTimesByWatchVideo", value);
		}
	}

	public int FreeRevive
	{
		get
		{
			return PlayerPrefs.GetInt("FreeRevive", 0);
		}
		set
		{
			PlayerPrefs.SetInt("FreeRevive", value);
		}
	}

	/// <summary>
	/// The key is built from the type number, so type 2 reads "DisGood2BuyTimes". A missing key
	/// returns 0.
	/// </summary>
	public int GetDisGoodBuyInfo(int type)
	{
		if (!PlayerPrefs.HasKey("DisGood" + type + "BuyTimes"))
		{
			return 0;
		}
		return PlayerPrefs.GetInt("DisGood" + type + "BuyTimes", 0);
	}

	/// <summary>
	/// The stored count becomes Count; nothing is added to it. The seed to 0 is overwritten at
	/// once, and omitting Count stores 0. To increment, read GetDisGoodBuyInfo first and pass the
	/// result plus one.
	/// </summary>
	public void SetDisGoodBuyInfo(int type, int Count = 0)
	{
		if (!PlayerPrefs.HasKey("DisGood" + type + "BuyTimes"))
		{
			PlayerPrefs.SetInt("DisGood" + type + "BuyTimes", 0);
		}
		if (PlayerPrefs.HasKey("DisGood" + type + "BuyTimes"))
		{
			PlayerPrefs.SetInt("DisGood" + type + "BuyTimes", Count);
		}
	}

	public int PopDiscountPackageTimes
	{
		get
		{
			return PlayerPrefs.GetInt("PopDiscountPackageTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("PopDiscountPackageTimes", value);
		}
	}

	public int EnterLevelTimes
	{
		get
		{
			return PlayerPrefs.GetInt("EnterLevelTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("EnterLevelTimes", value);
		}
	}

	public int DailyGetCoinByAddMoveBtnVideoTimes
	{
		get
		{
			// This key also differs from the property name, and so do the keys of the next two
			// properties and AddCoinBtnClickedTimes.
			return PlayerPrefs.GetInt("DailyAddMoveVideoTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DailyAddMoveVideoTimes", value);
		}
	}

	public int DailyGetCoinByCloseShopVideoTimes
	{
		get
		{
			return PlayerPrefs.GetInt("DailyCloseShopVideoTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DailyCloseShopVideoTimes", value);
		}
	}

	public int TotalGetCoinByCloseShopVideoTimes
	{
		get
		{
			return PlayerPrefs.GetInt("TotalCloseShopVideoTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("TotalCloseShopVideoTimes", value);
		}
	}

	public int dailyLevelFinishedNum
	{
		get
		{
			return PlayerPrefs.GetInt("dailyLevelFinishedNum", 0);
		}
		set
		{
			PlayerPrefs.SetInt("dailyLevelFinishedNum", value);
		}
	}

	public int AddCoinBtnClickedTimes
	{
		get
		{
			return PlayerPrefs.GetInt("AddCoinBtnClicked", 0);
		}
		set
		{
			PlayerPrefs.SetInt("AddCoinBtnClicked", value);
		}
	}

	/// <summary>
	/// The key is "Enter" followed by the level number, so level 12 reads "Enter12". A level never
	/// written returns 0.
	/// </summary>
	public int GetEnterLevelInfo(int level)
	{
		if (!PlayerPrefs.HasKey("Enter" + level))
		{
			return 0;
		}
		return PlayerPrefs.GetInt("Enter" + level, 0);
	}

	/// <summary>
	/// Count is written directly, the same way SetDisGoodBuyInfo does it, and it defaults to 0.
	/// </summary>
	public void SetEnterLevelInfo(int level, int Count = 0)
	{
		if (!PlayerPrefs.HasKey("Enter" + level))
		{
			PlayerPrefs.SetInt("Enter" + level, 0);
		}
		if (PlayerPrefs.HasKey("Enter" + level))
		{
			PlayerPrefs.SetInt("Enter" + level, Count);
		}
	}

	public int DailyState
	{
		get
		{
			return PlayerPrefs.GetInt("DailyState", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DailyState", value);
		}
	}

	public int VIP
	{
		get
		{
			return PlayerPrefs.GetInt("VIP", 0);
		}
		set
		{
			PlayerPrefs.SetInt("VIP", value);
		}
	}

	public int DiscountState
	{
		get
		{
			return PlayerPrefs.GetInt("DiscountState", 0);
		}
		set
		{
			PlayerPrefs.SetInt("DiscountState", value);
		}
	}

	public double LatestWatchVideoTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("LatestWatchVideoTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("LatestWatchVideoTimeStamp", value.ToString());
		}
	}

	/// <summary>
	/// The value is written as given, 1 by default, and is not added to the stored count.
	/// </summary>
	public void SetWatchVideoTimes(int value = 1)
	{
		PlayerPrefs.SetInt("WatchVideoTimes", value);
	}

	public void ResetWatchVideoTimes()
	{
		PlayerPrefs.SetInt("WatchVideoTimes", 0);
	}

	public int GetWatchVideoTimes()
	{
		return PlayerPrefs.GetInt("WatchVideoTimes", 0);
	}

	public double LatestWatchShopTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("LatestWatchShopTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("LatestWatchShopTimeStamp", value.ToString());
		}
	}

	/// <summary>
	/// Storing 1 marks the slot for this type, so type 3 writes "WatchShopTime3s".
	/// GetWatchShopTimeInfo reads 0 until this is called.
	/// </summary>
	public void SetWatchShopTimeInfo(int type)
	{
		PlayerPrefs.SetInt("WatchShopTime" + type + "s", 1);
	}

	public int GetWatchShopTimeInfo(int type)
	{
		return PlayerPrefs.GetInt("WatchShopTime" + type + "s", 0);
	}

	/// <summary>
	/// Only the three type slots written below are cleared. A slot set for any other type keeps its
	/// value.
	/// </summary>
	public void ResetAllWatchShopTimeInfos()
	{
		PlayerPrefs.SetInt("WatchShopTime" + 3 + "s", 0);
		PlayerPrefs.SetInt("WatchShopTime" + 10 + "s", 0);
		PlayerPrefs.SetInt("WatchShopTime" + 17 + "s", 0);
	}

	public double ContinuousLoginTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("ContinuousLoginTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("ContinuousLoginTimeStamp", value.ToString());
		}
	}

	public int ContinuousLoginDays
	{
		get
		{
			return PlayerPrefs.GetInt("ContinuousLoginDays", 0);
		}
		set
		{
			PlayerPrefs.SetInt("ContinuousLoginDays", value);
			// The value is saved first. An event is then tracked only for exactly 3, 5 or 7, and
			// it is tracked again each time one of those values is set.
			switch (value)
			{
			case 3:
				SDKAgent.trackEvent(SDKAgent.dailylogin_3);
				break;
			case 5:
				SDKAgent.trackEvent(SDKAgent.dailylogin_5);
				break;
			case 7:
				SDKAgent.trackEvent(SDKAgent.dailylogin_7);
				break;
			}
		}
	}

	public int ConsumeCoinTimes
	{
		get
		{
			return PlayerPrefs.GetInt("ConsumeCoinTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("ConsumeCoinTimes", value);
		}
	}

	public int PayedTimes
	{
		get
		{
			return PlayerPrefs.GetInt("PayedTimes", 0);
		}
		set
		{
			// Setting the count to exactly 1 also sets VIP to 1. Other values leave VIP unchanged,
			// and nothing here sets it back to 0.
			if (value == 1)
			{
				VIP = 1;
			}
			PlayerPrefs.SetInt("PayedTimes", value);
		}
	}

	public int OpenShopPanelTimes
	{
		get
		{
			return PlayerPrefs.GetInt("OpenShopPanelTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("OpenShopPanelTimes", value);
		}
	}

	public int FirstEnterLoadingPanel
	{
		get
		{
			return PlayerPrefs.GetInt("FirstEnterLoadingPanel", 0);
		}
		set
		{
			PlayerPrefs.SetInt("FirstEnterLoadingPanel", value);
		}
	}

	public int FirstEnterLevel1
	{
		get
		{
			return PlayerPrefs.GetInt("FirstEnterLevel1", 0);
		}
		set
		{
			PlayerPrefs.SetInt("FirstEnterLevel1", value);
		}
	}

	public int FirstLoginMainScene
	{
		get
		{
			return PlayerPrefs.GetInt("FirstLoginMainScene", 0);
		}
		set
		{
			PlayerPrefs.SetInt("FirstLoginMainScene", value);
		}
	}

	public int FirstEnterBattleScene
	{
		get
		{
			return PlayerPrefs.GetInt("FirstEnterBattleScene", 0);
		}
		set
		{
			PlayerPrefs.SetInt("FirstEnterBattleScene", value);
		}
	}

	public int MusicSetting
	{
		get
		{
			// Music and audio default to 1 when unset, unlike most keys in this class.
			return PlayerPrefs.GetInt("MusicSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("MusicSetting", value);
		}
	}

	public int AudioSetting
	{
		get
		{
			return PlayerPrefs.GetInt("AudioSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("AudioSetting", value);
		}
	}

	public double GetLifeByWatchVideoTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("GetLifeByWatchVideoTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("GetLifeByWatchVideoTimeStamp", value.ToString());
		}
	}

	public double InfiniteLifeEndTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("InfiniteLifeEndTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("InfiniteLifeEndTimeStamp", value.ToString());
			// Only a future end does more than save. Then the old infinite timer is removed,
			// LifeValueChange is sent with 0, and a new timer is built for the seconds left,
			// carrying an InfLifeTimeChange event. A past end only saves, and any timer already
			// running is kept.
			if (IsInfiniteLifeState())
			{
				if (infiniteLifeTimer != null)
				{
					infiniteLifeTimer.Remove();
				}
				GameEvent gameEvent = new GameEvent();
				gameEvent.eventType = GameEventType.LifeValueChange;
				IntEventData intEventData = new IntEventData();
				intEventData.numVal = 0;
				gameEvent.eventData = intEventData;
				MatchGameSubSystemMgr.Instance.NotifyGameEvent(gameEvent);
				GameEvent gameEvent2 = new GameEvent();
				gameEvent2.eventType = GameEventType.InfLifeTimeChange;
				IntEventData intEventData2 = new IntEventData();
				intEventData2.numVal = 0;
				gameEvent2.eventData = intEventData2;
				// Seconds left until the end. For example, an end of 10000 with now at 9400 gives
				// a 600 s timer.
				double seconds = value - MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
				infiniteLifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(seconds, OnInfiniteLifeFinish, false, MatchGameSubSystemMgr.Instance.NotifyGameEvent, gameEvent2);
			}
		}
	}

	/// <summary>
	/// The grant is added on top of what remains: the new end is now plus the current timer's
	/// remaining time plus seconds. For example, 1200 s left and a 3600 s grant give now + 4800.
	/// With no timer, the remaining time counts as 0.
	/// </summary>
	private void SetInfiniteLifeEndTimeStamp(double seconds)
	{
		double remainTime = 0.0;
		if (infiniteLifeTimer != null)
		{
			remainTime = infiniteLifeTimer.remainTime;
		}
		InfiniteLifeEndTimeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now) + remainTime + seconds;
	}

	/// <summary>
	/// Clearing the flag and assigning Life to itself runs CheckLife again. That restarts
	/// regeneration if lives are below 5, and the setter now sends a normal LifeValueChange because
	/// infinite life is over.
	/// </summary>
	private void OnInfiniteLifeFinish()
	{
		isAutoAddingLife = false;
		Life = Life;
	}

	public int Life
	{
		get
		{
			return PlayerPrefs.GetInt("Life", 0);
		}
		set
		{
			// Values above 5 are clamped to 5. Negative values are not clamped here; the
			// constructor repairs a stored negative instead.
			if (value > 5)
			{
				value = 5;
			}
			if (PlayerPrefs.GetInt("Life", 0) != value)
			{
				// A drop from a full 5 to 4 starts a new regeneration period due at now +
				// LifeAddTime. The flag is cleared so that CheckLife below creates the timer.
				// Other decreases keep the existing due time.
				if (PlayerPrefs.GetInt("Life", 0) == 5 && value == 4)
				{
					isAutoAddingLife = false;
					NextLifeAddingTimeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now) + (double)MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime;
				}
				PlayerPrefs.SetInt("Life", value);
			}
			// CheckLife runs on every assignment, including an unchanged value. This is why `Life
			// = Life` can be used to refresh the timers.
			CheckLife(value);
			// During infinite life the event carrying the count is not sent. The infinite-life
			// setter sends 0 instead.
			if (!IsInfiniteLifeState())
			{
				GameEvent gameEvent = new GameEvent();
				gameEvent.eventType = GameEventType.LifeValueChange;
				IntEventData intEventData = new IntEventData();
				intEventData.numVal = value;
				gameEvent.eventData = intEventData;
				MatchGameSubSystemMgr.Instance.NotifyGameEvent(gameEvent);
			}
		}
	}

	public double NextLifeAddingTimeStamp
	{
		get
		{
			// This is the absolute time when the next life is due. CheckLife compares it with the
			// current time to count lives earned while no timer ran.
			return Convert.ToDouble(PlayerPrefs.GetString("NextLifeAddingTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("NextLifeAddingTimeStamp", value.ToString());
		}
	}

	public double ResetTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("ResetTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("ResetTimeStamp", value.ToString());
		}
	}

	public double StartTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("StartTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("StartTimeStamp", value.ToString());
		}
	}

	public double LoginTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("LoginTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("LoginTimeStamp", value.ToString());
		}
	}

	public float Consumption
	{
		get
		{
			return PlayerPrefs.GetFloat("Consumption", 0f);
		}
		set
		{
			PlayerPrefs.SetFloat("Consumption", value);
		}
	}

	public double NextDisGoodPurchasingTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("NextDisGoodPurchasingTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("NextDisGoodPurchasingTimeStamp", value.ToString());
		}
	}

	public double NextAllowToWatchVideoTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("NextAllowToWatchVideoTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("NextAllowToWatchVideoTimeStamp", value.ToString());
		}
	}

	public int WatchVideoConsumTimes
	{
		get
		{
			return PlayerPrefs.GetInt("WatchVideoConsumTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("WatchVideoConsumTimes", value);
		}
	}

	public void SetNextDisGoodPurchasingTimeStamp(float hours)
	{
		// Hours become seconds before being added to now. For example, 1.5 hours from now 1000
		// stores 1000 + 5400 = 6400. The product is computed in float before it is added to the
		// double.
		double timeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
		double nextDisGoodPurchasingTimeStamp = timeStamp + hours * 60f * 60f;
		NextDisGoodPurchasingTimeStamp = nextDisGoodPurchasingTimeStamp;
	}

	public double DisGoodPropNextTimeStamp
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("DisGoodPropNextTimeStamp", "0"));
		}
		set
		{
			PlayerPrefs.SetString("DisGoodPropNextTimeStamp", value.ToString());
		}
	}

	public void SetDisGoodPropNextTimeStamp(float hours)
	{
		// Same conversion as SetNextDisGoodPurchasingTimeStamp, stored in
		// DisGoodPropNextTimeStamp.
		double timeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
		double disGoodPropNextTimeStamp = timeStamp + hours * 60f * 60f;
		DisGoodPropNextTimeStamp = disGoodPropNextTimeStamp;
	}

	public double DisGoodPropNextTimeStamp2
	{
		get
		{
			return Convert.ToDouble(PlayerPrefs.GetString("DisGoodPropNextTimeStamp2", "0"));
		}
		set
		{
			PlayerPrefs.SetString("DisGoodPropNextTimeStamp2", value.ToString());
		}
	}

	public void SetDisGoodPropNextTimeStamp2(float hours)
	{
		// Same conversion again, stored in the second slot.
		double timeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
		double disGoodPropNextTimeStamp = timeStamp + hours * 60f * 60f;
		DisGoodPropNextTimeStamp2 = disGoodPropNextTimeStamp;
	}

	public void SetLevelReviveTimes(int level)
	{
		// This adds one to the level's revive count, and a missing key starts the count at 1.
		int reviveTimes = 1;
		if (PlayerPrefs.HasKey("Level" + level + "Revive"))
		{
			reviveTimes = PlayerPrefs.GetInt("Level" + level + "Revive", 0) + 1;
		}
		PlayerPrefs.SetInt("Level" + level + "Revive", reviveTimes);
	}

	public int GetLevelReviveTimes(int level)
	{
		return PlayerPrefs.GetInt("Level" + level + "Revive", 0);
	}

	public void SetLevelWinTimes(int level)
	{
		// Same counting for wins. HasKey has already confirmed the key exists, so GetInt is called
		// without a default.
		int winTimes = 1;
		if (PlayerPrefs.HasKey("Level" + level + "Win"))
		{
			winTimes = PlayerPrefs.GetInt("Level" + level + "Win") + 1;
		}
		PlayerPrefs.SetInt("Level" + level + "Win", winTimes);
	}

	public int GetLevelWinTimes(int level)
	{
		return PlayerPrefs.GetInt("Level" + level + "Win", 0);
	}

	public int ShowTimes
	{
		get
		{
			return PlayerPrefs.GetInt("ShowTimes", 0);
		}
		set
		{
			PlayerPrefs.SetInt("ShowTimes", value);
		}
	}

	public int Coins
	{
		get
		{
			return PlayerPrefs.GetInt("Coins", 0);
		}
		set
		{
			// Every write sends CoinChange with no data, even when the value is unchanged. A `+=`
			// reads the coins and then writes them through this setter.
			PlayerPrefs.SetInt("Coins", value);
			GameEvent gameEvent = new GameEvent();
			gameEvent.eventType = GameEventType.CoinChange;
			MatchGameSubSystemMgr.Instance.NotifyGameEvent(gameEvent);
		}
	}

	public void SetKnapTool(int toolID, int count)
	{
		// The seed is overwritten at once, so the stored count is exactly count, negatives
		// included.
		if (!PlayerPrefs.HasKey("MTool" + toolID))
		{
			PlayerPrefs.SetInt("MTool" + toolID, 0);
		}
		PlayerPrefs.SetInt("MTool" + toolID, count);
	}

	public int GetKnapTool(int toolID)
	{
		if (!PlayerPrefs.HasKey("MTool" + toolID))
		{
			return 0;
		}
		int count = PlayerPrefs.GetInt("MTool" + toolID);
		// A stored negative is reset to 0 in prefs before the value is read back, so this method
		// does not return a value below 0.
		if (count < 0)
		{
			PlayerPrefs.SetInt("MTool" + toolID, 0);
		}
		return PlayerPrefs.GetInt("MTool" + toolID);
	}

	public void AddGoods(CGood good)
	{
		// An ID below 100 is one item: ID 1 goes to Coins, ID 2 to lives, and any other ID to that
		// tool's count. An ID of 100 or more is a bundle, and its goodItemList entries are applied
		// with the same ID rules.
		if (good.ID < 100)
		{
			if (good.ID == 1)
			{
				Coins += good.Num;
				MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("CoinGetting", 1f);
			}
			else if (good.ID == 2)
			{
				// A positive Num adds lives, which the Life setter caps at 5. Zero or a negative
				// Num is hours of infinite life; for example, -2 gives 7200 seconds, added to the
				// time already remaining.
				if (good.Num > 0)
				{
					Life += good.Num;
				}
				else
				{
					double seconds = 3600 * -good.Num;
					SetInfiniteLifeEndTimeStamp(seconds);
				}
			}
			else
			{
				int knapTool = GetKnapTool(good.ID) + good.Num;
				SetKnapTool(good.ID, knapTool);
			}
		}
		else
		{
			// A bundle with a null list grants nothing. Coin entries inside a bundle play no
			// sound, unlike a single coin good.
			if (good.goodItemList == null)
			{
				return;
			}
			for (int i = 0; i < good.goodItemList.Count; i++)
			{
				if (good.goodItemList[i].ID == 1)
				{
					Coins += good.goodItemList[i].Num;
				}
				else if (good.goodItemList[i].ID == 2)
				{
					if (good.goodItemList[i].Num > 0)
					{
						Life += good.goodItemList[i].Num;
					}
					else
					{
						double seconds2 = 3600 * -good.goodItemList[i].Num;
						SetInfiniteLifeEndTimeStamp(seconds2);
					}
				}
				else
				{
					int knapTool2 = GetKnapTool(good.goodItemList[i].ID) + good.goodItemList[i].Num;
					SetKnapTool(good.goodItemList[i].ID, knapTool2);
				}
			}
		}
	}

	public void ResetTask(int taskID)
	{
		// The task is set to "0_0" whether or not it existed before.
		if (!PlayerPrefs.HasKey("MTask" + taskID))
		{
			PlayerPrefs.SetString("MTask" + taskID, "0_0");
		}
		if (PlayerPrefs.HasKey("MTask" + taskID))
		{
			PlayerPrefs.SetString("MTask" + taskID, "0_0");
		}
	}

	/// <summary>
	/// Task progress is stored as two numbers joined by "_", and isFirstArg selects which number is
	/// replaced. For example, stored "3_7" with SetTask(id, false, 9) becomes "3_9".
	/// </summary>
	public void SetTask(int taskID, bool isFirstArg, int arg)
	{
		if (!PlayerPrefs.HasKey("MTask" + taskID))
		{
			PlayerPrefs.SetString("MTask" + taskID, "0_0");
		}
		if (!PlayerPrefs.HasKey("MTask" + taskID))
		{
			return;
		}
		// Split needs exactly one underscore in the stored text; ResetTask and this method both
		// keep that form.
		string[] args = PlayerPrefs.GetString("MTask" + taskID).Split('_');
		string value = (!isFirstArg) ? (args[0] + "_" + arg) : (arg + "_" + args[1]);
		PlayerPrefs.SetString("MTask" + taskID, value);
	}

	public string GetTask(int taskID)
	{
		return PlayerPrefs.GetString("MTask" + taskID, "0_0");
	}

	public int Stars
	{
		get
		{
			return PlayerPrefs.GetInt("Stars", 0);
		}
		set
		{
			// The achievement system receives the new value before it is saved.
			MatchGameSubSystemMgr.Instance.AchievementSystem.UpdateStarAchInfo(value);
			PlayerPrefs.SetInt("Stars", value);
		}
	}

	public bool IsInfiniteLifeState()
	{
		bool result = false;
		double timeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
		// The result is true only while now is strictly before the stored end. A stored end of 0
		// gives false.
		if (timeStamp >= InfiniteLifeEndTimeStamp)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// This method schedules life regeneration. At 5 lives it removes the timer and sends
	/// NorLifeTimeChange with 0. Below 5, when no regeneration is running, it either waits for the
	/// stored due time or grants the lives earned since that time passed and schedules the rest.
	/// Timers made during infinite life get no notify callback.
	/// </summary>
	private void CheckLife(int life)
	{
		if (life == 5)
		{
			if (lifeTimer != null)
			{
				lifeTimer.Remove();
			}
			GameEvent gameEvent = new GameEvent();
			gameEvent.eventType = GameEventType.NorLifeTimeChange;
			IntEventData intEventData = new IntEventData();
			intEventData.numVal = 0;
			gameEvent.eventData = intEventData;
			MatchGameSubSystemMgr.Instance.NotifyGameEvent(gameEvent);
		}
		// The flag is set before any Life assignment below. The nested Life setter calls back into
		// CheckLife and returns here instead of rescheduling.
		if (life > 4 || isAutoAddingLife)
		{
			return;
		}
		if (lifeTimer != null)
		{
			lifeTimer.Remove();
		}
		isAutoAddingLife = true;
		double timeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
		// The due time has not arrived yet, so the timer waits out the gap. For example, due at
		// 5000 with now at 4700 gives a 300 s timer.
		if (timeStamp <= NextLifeAddingTimeStamp)
		{
			if (IsInfiniteLifeState())
			{
				lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(NextLifeAddingTimeStamp - timeStamp, AddLife, true, null, (GameEvent)null);
				return;
			}
			GameEvent gameEvent2 = new GameEvent();
			gameEvent2.eventType = GameEventType.NorLifeTimeChange;
			IntEventData intEventData2 = new IntEventData();
			intEventData2.numVal = 0;
			gameEvent2.eventData = intEventData2;
			lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(NextLifeAddingTimeStamp - timeStamp, AddLife, true, MatchGameSubSystemMgr.Instance.NotifyGameEvent, gameEvent2);
			return;
		}
		// Worked example, taking LifeAddTime as 1800 purely for illustration. If now is 4000 s
		// past NextLifeAddingTimeStamp, then extraLives = 2 and leftoverSeconds = 400. With life 1, Life++ gives 2,
		// then Life += 2 gives 4, and the next life is due in 1400 s.
		double seconds = timeStamp - NextLifeAddingTimeStamp;
		// Both the count and the remainder use the gap truncated to whole seconds. The first
		// period has already earned the Life++ below.
		int extraLives = (int)seconds / MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime;
		int leftoverSeconds = (int)seconds % MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime;
		// If one more life fills the bar, lives are set to 5, and the setter's CheckLife(5)
		// removes the timer.
		if (life + 1 >= 5)
		{
			Life = 5;
			return;
		}
		// Next due time is now plus whatever is left of the current period.
		Life++;
		seconds = MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime - leftoverSeconds;
		NextLifeAddingTimeStamp = timeStamp + seconds;
		if (extraLives <= 0)
		{
			if (IsInfiniteLifeState())
			{
				lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(seconds, AddLife, true, null, (GameEvent)null);
				return;
			}
			GameEvent gameEvent3 = new GameEvent();
			gameEvent3.eventType = GameEventType.NorLifeTimeChange;
			IntEventData intEventData3 = new IntEventData();
			intEventData3.numVal = 0;
			gameEvent3.eventData = intEventData3;
			lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(seconds, AddLife, true, MatchGameSubSystemMgr.Instance.NotifyGameEvent, gameEvent3);
		}
		else if (life + extraLives < 5)
		{
			Life += extraLives;
			if (IsInfiniteLifeState())
			{
				lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(seconds, AddLife, true, null, (GameEvent)null);
				return;
			}
			GameEvent gameEvent4 = new GameEvent();
			gameEvent4.eventType = GameEventType.NorLifeTimeChange;
			IntEventData intEventData4 = new IntEventData();
			intEventData4.numVal = 0;
			gameEvent4.eventData = intEventData4;
			lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(seconds, AddLife, true, MatchGameSubSystemMgr.Instance.NotifyGameEvent, gameEvent4);
		}
		else
		{
			Life = 5;
		}
	}

	/// <summary>
	/// This is the timer callback for one regenerated life. Once lives reach 5 it stops, and the
	/// setter's CheckLife(5) removes the timer. Otherwise it moves the due time to now +
	/// LifeAddTime and replaces the timer with a full-period one.
	/// </summary>
	private void AddLife()
	{
		Life++;
		if (Life >= 5)
		{
			return;
		}
		if (lifeTimer != null)
		{
			lifeTimer.Remove();
		}
		NextLifeAddingTimeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now) + (double)MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime;
		if (IsInfiniteLifeState())
		{
			lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime, AddLife, true, null, (GameEvent)null);
			return;
		}
		GameEvent gameEvent = new GameEvent();
		gameEvent.eventType = GameEventType.NorLifeTimeChange;
		IntEventData intEventData = new IntEventData();
		intEventData.numVal = 0;
		gameEvent.eventData = intEventData;
		lifeTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(MatchGameSubSystemMgr.Instance.TimeSystem.LifeAddTime, AddLife, true, MatchGameSubSystemMgr.Instance.NotifyGameEvent, gameEvent);
	}

	public PlayerData()
	{
		// Load order matters here. The infinite end is restored first, so its setter restarts an
		// active infinite timer and IsInfiniteLifeState is correct when Life's setter runs
		// CheckLife. Reassigning NextLifeAddingTimeStamp last writes back the stored value,
		// including any update CheckLife made, or 0 when the key is absent.
		if (PlayerPrefs.HasKey("InfiniteLifeEndTimeStamp"))
		{
			InfiniteLifeEndTimeStamp = Convert.ToDouble(PlayerPrefs.GetString("InfiniteLifeEndTimeStamp"));
		}
		else
		{
			InfiniteLifeEndTimeStamp = 0.0;
		}
		if (PlayerPrefs.HasKey("Life"))
		{
			Life = PlayerPrefs.GetInt("Life", 0);
			// A stored negative count is replaced by a full 5.
			if (Life < 0)
			{
				Life = 5;
			}
		}
		else
		{
			Life = 5;
		}
		if (PlayerPrefs.HasKey("Level"))
		{
			Level = PlayerPrefs.GetInt("Level", 1);
			// If the loaded level already has a positive MLevel2 count, that count is reset to 0.
			// Loading a level other than 1 also counts as a change, so SaveProgress and the
			// achievement update run at startup.
			int levelInfo = GetLevelInfo2(Level);
			if (levelInfo > 0)
			{
				SetLevelInfo2(Level);
			}
		}
		else
		{
			Level = 1;
		}
		if (PlayerPrefs.HasKey("NextLifeAddingTimeStamp"))
		{
			NextLifeAddingTimeStamp = Convert.ToDouble(PlayerPrefs.GetString("NextLifeAddingTimeStamp"));
		}
		else
		{
			NextLifeAddingTimeStamp = 0.0;
		}
	}

	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			// SaveProgress and the achievement update run only on a real change, but the pref is
			// written on every assignment.
			if (level != value)
			{
				SDKAgent.SaveProgress(value);
				if (MatchGameSubSystemMgr.Instance.AchievementSystem != null)
				{
					MatchGameSubSystemMgr.Instance.AchievementSystem.UpdateLevelAchInfo(value);
				}
			}
			level = value;
			PlayerPrefs.SetInt("Level", level);
		}
	}

	/// <summary>
	/// finishCount is written directly, the same way the other Set*Info methods work, and defaults
	/// to 0.
	/// </summary>
	public void SetLevelInfo2(int level, int finishCount = 0)
	{
		if (!PlayerPrefs.HasKey("MLevel2" + level))
		{
			PlayerPrefs.SetInt("MLevel2" + level, 0);
		}
		if (PlayerPrefs.HasKey("MLevel2" + level))
		{
			PlayerPrefs.SetInt("MLevel2" + level, finishCount);
		}
	}

	public int GetLevelInfo2(int level)
	{
		if (!PlayerPrefs.HasKey("MLevel2" + level))
		{
			return 0;
		}
		return PlayerPrefs.GetInt("MLevel2" + level, 0);
	}
}
