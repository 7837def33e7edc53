/*
 * Typed Parse object for records of the GameAlerts class, plus a static query that asks the cloud
 * function checkAnnouncement for an announcement to show. Each property reads and writes a backend
 * field through the ParseObject property helpers. The query sends the app version, the last check
 * date and a platform label, and the returned Task yields the object the function returns.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Parse.Internal;
using UnityEngine;

[ParseClassName("GameAlerts")]
public class POAnnouncement : ParseObject
{
    /// <summary>
    /// Parse subclasses need a public parameterless constructor so the SDK can build instances from
    /// server data.
    /// </summary>
    public POAnnouncement() {
    }
    [ParseFieldName("announcement")]
    public string Announcement_ENG {
        // The string given to GetProperty and SetProperty is the C# property name, which the SDK
        // maps to the ParseFieldName backend field ("announcement" here), so a rename must change
        // both together.
        get { return GetProperty<string>("Announcement_ENG"); }
        set { SetProperty<string>(value, "Announcement_ENG"); }
    }
    [ParseFieldName("title")]
    public string Title {
        get { return GetProperty<string>("Title"); }
        set { SetProperty<string>(value, "Title"); }
    } 
    [ParseFieldName("imageUrl")]
    public string ImageUrl {
        get { return GetProperty<string>("ImageUrl"); }
        set { SetProperty<string>(value, "ImageUrl"); }
    }
    [ParseFieldName("gameName")]
    public string GameName {
        get { return GetProperty<string>("GameName"); }
        set { SetProperty<string>(value, "GameName"); }
    }
    [ParseFieldName("appStoreLink")]
    public string AppStoreLink {
        get { return GetProperty<string>("AppStoreLink"); }
        set { SetProperty<string>(value, "AppStoreLink"); }
    }
    [ParseFieldName("playStoreLink")]
    public string PlayStoreLink {
        get { return GetProperty<string>("PlayStoreLink"); }
        set { SetProperty<string>(value, "PlayStoreLink"); }
    } 
    [ParseFieldName("deepLink")]
    public string DeepLink {
        get { return GetProperty<string>("DeepLink"); }
        set { SetProperty<string>(value, "DeepLink"); }
    }    
    [ParseFieldName("campaignID")]
    public string CampaignID {
        get { return GetProperty<string>("CampaignID"); }
        set { SetProperty<string>(value, "CampaignID"); }
    }
    [ParseFieldName("announcementID")]
    public string AnnouncementID {
        get { return GetProperty<string>("AnnouncementID"); }
        set { SetProperty<string>(value, "AnnouncementID"); }
    }
    public static Task<POAnnouncement> GetLatestAnnouncement(DateTime lastCheckDate) {
		// Any platform other than Android, including the editor and desktop builds, is reported as
		// IOS.
		string platformString = "IOS";
		if (Application.platform == RuntimePlatform.Android) {
			platformString = "Android";
		} 

        IDictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("version", MobileOS.VersionString);
        parameters.Add("lastDateChecked", lastCheckDate);
        parameters.Add("platform", platformString);
        return ParseCloud.CallFunctionAsync<POAnnouncement>("checkAnnouncement", parameters);
    }
}
