/*
 * Sends named custom events to Unity Analytics. The event names are public static strings passed
 * to CustomEvent, and Instance points to whichever instance ran Awake last.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class CustomAnalytics : UnityEngine.MonoBehaviour
{

	public static CustomAnalytics Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// These are static fields, not constants, so any code can reassign an event name at run time.
	/// </summary>
	public static string GameCompleted = "GameCompleted";
	public static string RequestReview = "RequestReview";

	public static string AdCharacter = "AD_Character";
	public static string AdCoins = "AD_Coins";
	public static string AdStar = "AD_Star";
	public static string AdInterstitial = "AD_Interstitial";
	public static string AdInterstitialForTries = "AD_InterstitialForTries";

	public static string AdTreasure = "AD_Treasure";
	
	public static string ChallengeDone = "ChallengeFriend";
	public static string ChallengeDonePopUp = "ChallengeFriendPopUp";
	public static string DeepLinkOpen = "ChallengeLinkOpen";

	public static string UnlockCharacter = "UnlockCharacter";
	public static string UnlockLevel = "UnlockLevel";

	public static string OpenShopCoins = "OpenShopCoins";

	public static string TreasureReminderEnabled = "TreasureReminderEnabled";

	public static string LevelStart = "LevelStart";

	public static string MissioModeStart = "MissioModeStart";

	public static string UpgradeCharacter = "UpgradeCharacter";

	public static string Share = "Share";

	public static string CrossPromo = "CrossPromo";
	public static string CrossPromoBig = "CrossPromoBig";
	public static string CrossPromoOpened = "CrossPromoOpen";
	public static string CrossPromoOpenedButton = "CrossPromoOpenButton";

	public static string ResetDone = "Reset";

	private const Dictionary<string, object> Empty = null;
	public static string PurhacedDone = "IAPDone";

	/// <summary>
	/// With no details the event is sent by name alone; otherwise the dictionary goes along as its
	/// parameters.
	/// </summary>
	public void CustomEvent(string eventName, Dictionary<string, object> details = null)
	{
		if(details == null)
			Analytics.CustomEvent(eventName);
		else
			Analytics.CustomEvent(eventName, details);

	}
}
