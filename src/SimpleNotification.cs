/*
 * Schedules local reminders for recharged lives and a ready daily bonus through UTNotifications,
 * gated by a user setting kept in ObscuredPrefs. Awake loads the setting, and Init, called during
 * boot, starts the notification manager and subscribes to registration ids. Each reminder kind has
 * a fixed id, and scheduling cancels that id first, so each kind has at most one pending reminder.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UTNotifications;

internal class SimpleNotification : Singleton<SimpleNotification> {
    private const string TAG = "SimpleNotification";

    private const string keySettingNoti = "keySettingNoti";

    private const string strTitle = "Monkey Fruits Crush";
    private const string strHeartsMessage = "Your lives are now recharged. Play!";
    private const string strDailyMessage = "Yahoo! You have a DAILYBONUS ready to Spin. Go!";


    public const int id_life_noti = 1;
    public const int id_daily_noti = 2;

    private bool isNotification = true;
    public bool IsNotification {
        get { return isNotification; }
        set { isNotification = value; }
    }

    void Awake () {
        // Defaults to enabled when the setting was never saved.
        isNotification = ObscuredPrefs.GetBool(keySettingNoti, true);
	}

    public void Init()
    {
		Manager.Instance.Initialize(true, 0, false); // 0 : FCM and APNS
        Manager.Instance.OnSendRegistrationId += SendRegistrationId;
    }
    
    public void SetNotificationBool(bool bSet)
    {
        isNotification = bSet;
        ObscuredPrefs.SetBool(keySettingNoti, isNotification);

        // Turning notifications off cancels everything pending; turning them on schedules nothing
        // until the next Send call.
        if (!bSet) {
            Manager.Instance.CancelAllNotifications();
        }
    }

    /// <summary>
    /// Called when the registration id is available.
    /// </summary>
    /// <param name="providerName">Provider name.</param>
    /// <param name="token">Token.</param>
    protected void SendRegistrationId(string providerName, string token)
    {
        // An empty token is only logged; a valid token is not used further here.
        if (string.IsNullOrEmpty(token))
        {
            RiverLogger.Log(string.Format("Failed to get the registration id", providerName));
            return;
        }
    }

    public void SendLifeNotification(int delay)
    {
        if (!isNotification)
            return;

        // Cancelling the same id first makes a new schedule replace the earlier lives reminder.
        CancelLifeNotification(id_life_noti);

        // delay is passed straight through as the trigger delay.
        Manager.Instance.ScheduleNotification(delay, strTitle, strHeartsMessage, id_life_noti, null, "icon_res", -1);
    }


    public void CancelLifeNotification(int id)
    {
        Manager.Instance.CancelNotification(id);
    }

    public void SendDailyNotification(int delay)
    {
        if (!isNotification)
            return;

        // CancelLifeNotification cancels whatever id it is given, so it clears the daily reminder
        // here.
        CancelLifeNotification(id_daily_noti);
        Manager.Instance.ScheduleNotification(delay, strTitle, strDailyMessage, id_daily_noti, null, "icon_res", -1);
    }


}
