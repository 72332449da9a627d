/*
 * Keeps a life timer that counts down the seconds to the next heart while hearts are below
 * FullLifeCount. Update drives the timer while the app runs, and ResumeProcess credits the time
 * since the UTC moment PauseProcess saved on pause or quit. Every change ends in SetLifeTimer,
 * which saves the timer and passes the heart count and timer to OnTimerCallBack. The daily bonus
 * and connection-gap checks return early until OnGetServerTimeAsync has parsed a server date, and
 * both store their timestamps in formatDate.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Globalization;

public class TimeManager : Singleton<TimeManager>
{
    private DateTime serverDate;
    bool isServerTimeSet = false;

    private const string formatDate = "yyyy-MM-ddTHH:mm:ss.fffZ";

    /// <summary>
    /// Seconds needed to regain one heart; timer values are in seconds because they are compared
    /// with TimeSpan.TotalSeconds and decremented by Time.deltaTime.
    /// </summary>
    public const int OneLifeChargeTime = 1200;
    public const int FullLifeCount = 5;
    public const int FullLifeChargeTime = OneLifeChargeTime * FullLifeCount;
    /// <summary>
    /// One day in seconds, used both as the delay of the daily notification and as the minimum gap
    /// between daily bonus claims.
    /// </summary>
    private const int DailyNotiTime = 3600 * 24;

    /// <summary>
    /// Receives the heart count (-1 with the unlimited purchase) and the seconds left on the timer
    /// each time SetLifeTimer runs.
    /// </summary>
    public Action<int, float> OnTimerCallBack;

    bool bUnlimited = false;

    private string keyPauseDate = "keyAppPauseDate";
    private string keyConnectTime = "keyConnectTime";
    private string keyLifeTime = "lifeTimer";
    private string keyDailyBonusTime = "keyDailyBonusTime";
    private float lifeTimer = OneLifeChargeTime;
    private bool bStartTimer = true;

    public bool IsServerTimeSet
    {
        get
        {
            return isServerTimeSet;
        }
    }

    public void Init()
    {
        bUnlimited = RiverPurchaseManager.Instance.IsPurchaedNonComsumable();
        // Loaded before ResumeProcess so offline time is subtracted from the remaining time saved
        // at the last run; with none saved the timer starts at a full charge.
        if (ObscuredPrefs.HasKey(keyLifeTime))
            lifeTimer = ObscuredPrefs.GetFloat(keyLifeTime);
        RiverLogger.Log("lifeTimer Loading = " + lifeTimer);
        ResumeProcess();
    }

    /// <summary>
    /// With the unlimited purchase, hearts are stored as -1 and the timer is held at 1200 seconds;
    /// with full hearts the timer is reset to one full charge. In both cases the timer is then
    /// saved and listeners are notified.
    /// </summary>
    public void SetLifeTimer()
    {
        //unlimitedlife
        int nHearts = 0;
        if(bUnlimited)
        {
            nHearts = -1;
            CognitoManager.Instance.SetHearts(nHearts);
            lifeTimer = 1200.0f;
        }
        else
        {
            nHearts = CognitoManager.Instance.GetHearts();
            if(nHearts >= FullLifeCount)
            {
                lifeTimer = OneLifeChargeTime;
            }
        }
        ObscuredPrefs.SetFloat(keyLifeTime, lifeTimer);
        RiverLogger.Log("OnTimerCallBack = " + OnTimerCallBack);
        if (OnTimerCallBack != null)
            OnTimerCallBack(nHearts, lifeTimer);
    }

    public float GetLifeTimer()
    {
        return lifeTimer;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        bStartTimer = !pauseStatus;

        RiverLogger.Log("TimeManager::OnApplicationPause = " + pauseStatus);
        if (pauseStatus)
        {
            PauseProcess();
        }
        else
        {
            ResumeProcess();
        }
    }

    void OnApplicationQuit()
    {
        PauseProcess();
    }

    void PauseProcess()
    {
        // Both ends of the offline span come from UtcNow, and the value is written in the current
        // culture's format, which DateTime.TryParse reads back in ResumeProcess.
        string date = DateTime.UtcNow.ToString();
        ObscuredPrefs.SetString(keyPauseDate, date);
    }

    public void ResumeProcess()
    {
        // 까만화면으로 넘어가는 시간이 있기때문에 다시 실행되어도 남은 시간 보고 계산하도록 수정
        DateTime pauseDate = DateTime.UtcNow;
        DateTime excuteDate = DateTime.UtcNow;


        int nHearts = CognitoManager.Instance.GetHearts();
        float spanSeconds;
        if (nHearts >= FullLifeCount)
        {
            lifeTimer = OneLifeChargeTime;
        }
        else
        {
            string date = ObscuredPrefs.GetString(keyPauseDate);
            RiverLogger.Log("SetHeartChargeTime::date = " + date);

            if (DateTime.TryParse(date, out pauseDate))
            {
                RiverLogger.Log("SetHeartChargeTime::pauseDate = " + pauseDate);
                RiverLogger.Log("SetHeartChargeTime::excuteDate = " + excuteDate);

                TimeSpan span = excuteDate - pauseDate;
                spanSeconds = (float)span.TotalSeconds;

                RiverLogger.Log("SetHeartChargeTime::spanSeconds = " + spanSeconds);
                if (spanSeconds > 0.0f)
                {
                    // Example: 300 seconds left and 2000 seconds away gives -1700, so one heart
                    // for the finished timer plus (int)(1700 / 1200) = 1 more, and the timer
                    // becomes 1200 + (-1700 % 1200) = 700, since the C# remainder keeps the sign
                    // of the negative dividend.
                    lifeTimer -= spanSeconds;
                    if (lifeTimer < 0.0f)
                    {
                        nHearts += 1;

                        nHearts += (int)(Mathf.Abs(lifeTimer) / OneLifeChargeTime);

                        if (nHearts >= FullLifeCount)
                        {
                            nHearts = FullLifeCount;
                        }

                        lifeTimer = OneLifeChargeTime + (lifeTimer % OneLifeChargeTime);

                        CognitoManager.Instance.SetHearts(nHearts);
                    }
                }
            }
            else
            {
                // When the saved date can't be read, the current time is stored so the next resume
                // has a valid start, and the timer keeps its value.
                PauseProcess();
                RiverLogger.LogError("keyPauseDate Parse Error");
            }
        }
        SetLifeTimer();

    }

    void Update()
    {
        if (!bStartTimer)
            return;
        int nHearts = CognitoManager.Instance.GetHearts();
        if (nHearts < FullLifeCount)
        {
            // The rest runs only when the whole-second part changes, so SetLifeTimer saves and
            // notifies about once per second instead of every frame.
            int prevRemainTimer = (int)lifeTimer;
            lifeTimer -= Time.deltaTime;
            if (prevRemainTimer != (int)lifeTimer)
            {
                // The cast truncates toward zero, so a heart is added only once the timer reaches
                // -1 or lower; the timer then restarts at a full charge.
                if ((int)lifeTimer < 0)
                {
                    lifeTimer = OneLifeChargeTime;
                    nHearts += 1;
                    CognitoManager.Instance.SetHearts(nHearts);
                }

                if (nHearts >= FullLifeCount)
                {
                    lifeTimer = OneLifeChargeTime;
                }
                SetLifeTimer();
            }
        }
    }

    public void SetDailyBonusGetTime()
    {
        if (!isServerTimeSet)
            return;

        ObscuredPrefs.SetString(keyDailyBonusTime, serverDate.ToString(formatDate));
        SimpleNotification.Instance.SendDailyNotification(DailyNotiTime);
    }

    public bool CanDailyBonusSpin()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        if (!isServerTimeSet)
        {
            return false;
        }

        string strGetTime = ObscuredPrefs.GetString(keyDailyBonusTime);
        RiverLogger.Log("CanDailyBonusSpin::strGetTime =" + strGetTime);

        // A missing record means no claim yet, so the spin is allowed.
        if (string.IsNullOrEmpty(strGetTime))
        {
            return true;
        }

        DateTime date;
        //24시간 형식에서 파싱
        if (DateTime.TryParseExact(strGetTime, formatDate,
                        null,
                        DateTimeStyles.AdjustToUniversal, out date))
        {
            RiverLogger.Log("CanDailyBonusSpin::date = " + date.ToString(formatDate));
            RiverLogger.Log("CanDailyBonusSpin::serverDate = " + serverDate.ToString(formatDate));
            TimeSpan spanTime = serverDate.Subtract(date);
            RiverLogger.Log("CanDailyBonusSpin::spanTime.TotalSeconds = " + spanTime.TotalSeconds);
            // The spin is allowed after a full day of server time, or when the stored claim lies
            // after the server date; a stored string that fails to parse falls through to false.
            if (spanTime.TotalSeconds >= DailyNotiTime)
            {
                return true;
            }
            else if (spanTime.TotalSeconds < 0)
            {
                return true;
            }
        }

        return false;
    }

    public void OnGetServerTimeAsync(string dateString)
    {
        RiverLogger.Log("OnGetServerTimeAsync::dateString = " + dateString);

        if (!string.IsNullOrEmpty(dateString))
        {
            if (DateTime.TryParseExact(dateString, formatDate,
                null,
                DateTimeStyles.AdjustToUniversal, out serverDate))
            {
                RiverLogger.Log("OnGetServerTimeAsync::serverDate = " + serverDate);
                isServerTimeSet = true;
                AdjustLimitMoveScore(dateString);

            }
        }
    }

    void AdjustLimitMoveScore(string dateString)
    {
        if (!isServerTimeSet)
            return;

        // The previous connection time is read before the current one overwrites it, so each call
        // compares against the last server connection; the first connection only records the time.
        string strGetTime = ObscuredPrefs.GetString(keyConnectTime);
        ObscuredPrefs.SetString(keyConnectTime, dateString);

        RiverLogger.Log("AdjustLimitMoveScore::strGetTime = " + strGetTime);
        if (string.IsNullOrEmpty(strGetTime))
        {
            return;
        }
        DateTime date;
        //24시간 형식에서 파싱
        if (DateTime.TryParseExact(strGetTime, formatDate,
                        null,
                        DateTimeStyles.AdjustToUniversal, out date))
        {
            TimeSpan spanTime = serverDate - date;
            // Days counts whole days only: a gap of 3 days 5 hours gives 3 and adds -75, while 2
            // days 23 hours gives 2 and changes nothing.
            if (spanTime.Days > 2)
            {
                CognitoManager.Instance.AddLimitScore((-25) * spanTime.Days);
            }
        }
    }

    public void SetLifeNotification(int lifeCount)
    {
        if (lifeCount < FullLifeCount)
        {
            // Seconds until hearts would reach FullLifeCount: the current timer plus a full charge
            // for each heart still missing after the next one. Example: 2 hearts with 300 seconds
            // left gives 300 + 1200 × 2 = 2700.
            int nTime = (int)lifeTimer;
            if (lifeCount < 4)
            {
                nTime += (OneLifeChargeTime * (4 - lifeCount));
            }

            if (nTime > 0)
            {
                SimpleNotification.Instance.SendLifeNotification(nTime);
            }
        }
    }
}
