/*
 * Checks a Parse backend for the latest announcement and shows it through the menu system, at most
 * about once every 20 hours and for a limited number of shows. GetAnnouncement starts a coroutine
 * that waits out the unjar dialog, decides whether a check is due, polls the Parse task, and waits
 * for the title menu before calling ShowAnnouncement. ShowAnnouncement either shows an image
 * announcement or, when nothing was fetched, falls back to the special offer dialog. The show
 * count and the last check time persist in PlayerPrefs and gate the next check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Parse;


public class AnnouncementManager : Singleton<AnnouncementManager>
{
    private const string LAST_ANNOUNCEMENT_TIME = "LastAnnoucnementCheckTime";
	private const string ANNOUNCEMENT_SHOWN_TIMES = "AnnouncementShownTimes";
	/// <summary>
	/// Default last-check time, parsed with the invariant culture; using it as the query date asks
	/// for announcements since then.
	/// </summary>
	private const string DEFAULT_ANNOUNCEMENT_TIME = "2000-01-01T01:00:00.000";
    private bool announcementAvailable;
    private POAnnouncement announcement;
	private int announcementShownTimes;
	private bool announcementCancelled;
	
	private bool debuggingEnabled;
	public bool DebuggingEnabled
	{
		get
		{
			return debuggingEnabled;
		}
		set
		{
			// Outside debug builds the flag is forced to false, so debugging cannot be turned on
			// in release builds.
			if (Debug.isDebugBuild)
				debuggingEnabled = value;
			else
				debuggingEnabled = false;
		}
	}
	
    void Awake()
    {
        Register();
        // Registering the subclass lets Parse queries return POAnnouncement objects.
        ParseObject.RegisterSubclass<POAnnouncement>();
        ParseInstallation installation = ParseInstallation.CurrentInstallation;
        installation.Add("GCMSenderId", "YOUR_GCM_SENDER_ID"); // Need to register GCM with full access for Parse use
        installation.SaveAsync();
		announcementShownTimes = PlayerPrefs.GetInt(ANNOUNCEMENT_SHOWN_TIMES, 0);

    }

    public void GetAnnouncement()
    {
        StartCoroutine(GetAnnouncementRoutine());
    }

    private System.Collections.IEnumerator GetAnnouncementRoutine()
    {
		// Clears any earlier cancel, so only a CancelAnnouncement made during this run suppresses
		// its ShowAnnouncement.
		announcementCancelled = false;
        // wait while the unjar dialog is the key menu
        while(Singleton<MenuController>.Shared.KeyMenu.gameObject == Singleton<UnjarDialog>.Shared.gameObject)
        {
            yield return null;
        }
        
        var lastCheckDate = DateTime.Parse(PlayerPrefs.GetString(LAST_ANNOUNCEMENT_TIME, DEFAULT_ANNOUNCEMENT_TIME), CultureInfo.InvariantCulture).ToUniversalTime();

        // Reads as (shown < 3 and more than 20 hours elapsed) or debugging. Example: shown 2
        // times, last check 21 hours ago, so the check runs; shown 3 times, it is skipped unless
        // debugging.
        if (announcementShownTimes < 3 && DateTime.Now.ToLocalTime().Subtract(lastCheckDate.ToLocalTime()) > new TimeSpan(20,0,0) || debuggingEnabled)
        {
            Debug.Log($"Last parse check date {lastCheckDate.ToLocalTime()}");
            Debug.Log($"Time since last check {DateTime.Now.ToLocalTime().Subtract(lastCheckDate.ToLocalTime())}");
            Debug.Log($"Resetting date check to force announcement ({(3 - announcementShownTimes)} left)");
            // Replaces the saved date with the default, so the query is not limited to
            // announcements since the last check.
            lastCheckDate = DateTime.Parse(DEFAULT_ANNOUNCEMENT_TIME).ToUniversalTime();

            Debug.Log("Time to check for announcement");
        }
        else
        {
            Debug.Log("Not time to check for announcement");
            yield break;
        }

        Task<POAnnouncement> task = POAnnouncement.GetLatestAnnouncement(lastCheckDate);
        // A coroutine cannot await, so the task is polled once per frame.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        // Holds the result until the title menu is no longer suspended before showing anything.
        while (Singleton<TitleMenu>.Shared.GetComponent<Menu>().IsSuspended)
        {
            yield return null;
        }

        // A faulted or canceled fetch leaves announcement null, which makes ShowAnnouncement show
        // the special offer instead.
        if (!task.IsFaulted && !task.IsCanceled)
        {
            announcement = task.Result;
            announcementAvailable = true;
            Debug.Log("Got announcement from Parse! " + announcement);
        }
        else
        {
            announcement = null;
			Debug.Log("No Parse announcements found " + task.Exception);
		}

        ShowAnnouncement();
        yield break;
    }

    public bool IsAnnouncementReady()
    {
        return announcementAvailable;
    }

    public void ShowAnnouncement()
    {
        if (announcementCancelled)
        {
	        announcementCancelled = false;
            Debug.Log("Announcement Display Cancelled");
            return;

        }

        if (announcement == null)
        {
            Singleton<MenuController>.Shared.ShowSpecialOffer(SpecialOfferDialog.ShowOrigin.AnnouncementManager);
            return;
        }
        // Only announcements with an empty GameName are shown; any other value does nothing here.
        if (String.IsNullOrEmpty(announcement.GameName))
        {
	        Singleton<MenuController>.Shared.ShowImageAnnouncement(announcement, delegate(bool complete)
		        {
			        // After a completed show the count rises and wraps from 4 back to 1. The time
			        // is saved in the invariant culture that the read at the top of the check
			        // uses.
			        announcementShownTimes++;
			        if (announcementShownTimes > 3)
			        {
				        announcementShownTimes = 1;
			        }
			        PlayerPrefs.SetString(LAST_ANNOUNCEMENT_TIME, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			        PlayerPrefs.SetInt(ANNOUNCEMENT_SHOWN_TIMES, announcementShownTimes);
			        PlayerPrefs.Save();
			        Analytics.ReportAnnouncementImpression(announcement, complete, announcementShownTimes);
		        });
        }
    }

    public void CancelAnnouncement()
    {
	    announcementCancelled = true;
    }
}
