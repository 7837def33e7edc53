/*
 * Schedules local notifications through UTNotifications: a lives-full reminder at a given time,
 * and absent-user reminders that Start reschedules every absentUserNotificationsCheckPeriod
 * seconds. Each reschedule moves their fire times forward while the app runs. Before scheduling,
 * any pending notification with the same id is cancelled, so a reschedule replaces the old entry.
 * On the first run the prompt flag is saved to Persistence and notifications are enabled. Calls
 * made before the singleton exists wait in postAwake until Awake runs them.
 */
using UnityEngine;
using UnityEngine.Events;
using Parse;
using System.Collections.Generic;
using System;
using System.Collections;
using UTNotifications;

public class Notifications : Singleton< Notifications > {
    public const string HasEverShownNotificationDialogKey = "Notifications.HasEverShownNotificationDialog";

    /// <summary>
    /// Ids are stored as strings but parsed with int.Parse when scheduled or cancelled, so they
    /// must be numeric.
    /// </summary>
    private const string LivesFullNotificationId = "1";
        
    [Serializable]
    public class NotificationData {
        public string ActionButtonLabel;
        /// <summary>
        /// One body is picked at random each time the notification is scheduled.
        /// </summary>
        public string[] AlertBodies;
    }

    [SerializeField]
    private NotificationData livesFullNotificationData;
    
    [Serializable]
    public class AbsentUserNotification {
        public string Id;
        /// <summary>
        /// Counted from each periodic check, not from the first launch.
        /// </summary>
        public int SecondsDelayed;
        public NotificationData Data;
    }
    
    [SerializeField]
    private AbsentUserNotification[] absentUserNotifications;
    [SerializeField]
    private int absentUserNotificationsCheckPeriod;
    
    List<ReceivedNotification> m_receivedNotifications = new List<ReceivedNotification>();
    ReceivedNotification m_clickedNotification;

    private bool hasEverShownNotificationDialog;

    /// <summary>
    /// Callbacks queued by WithShared while Shared is still null.
    /// </summary>
    private static System.Action< Notifications > postAwake;
    
    public static bool NotificationsEnabled {
        get {
            return Manager.Instance.NotificationsEnabled();
        }
    }
    
    protected void Awake() {
        Register();
        
        hasEverShownNotificationDialog = Persistence.GetBool( HasEverShownNotificationDialogKey, false );

        // Queued callbacks run once, and the field is then cleared so none of them repeats.
        if( postAwake != null ) {
			postAwake( this );
			postAwake = null;
		}
    }
    
    protected IEnumerator Start() {
        var notificationsManager = Manager.Instance;
		notificationsManager.OnNotificationClicked += OnNotificationClicked;
		notificationsManager.OnNotificationsReceived += OnNotificationsReceived;
        Initialize();
        
        // Debug builds get a test notification 45 seconds after start.
        if( Debug.isDebugBuild ) {
            EnqueueLivesFullNotification( System.DateTime.Now.AddSeconds(45) );
            Debug.Log("Scheduled local notif in 45 secs");
        }
        
        // The flag is saved before notifications are enabled, so the first-run prompt is recorded
        // even if enabling fails.
        if( !hasEverShownNotificationDialog ) {
            hasEverShownNotificationDialog = true;
            
            using( var save = Persistence.BeginSave() ) {
                save.SetBool( HasEverShownNotificationDialogKey, hasEverShownNotificationDialog );
            }
			RegisterNotifications();
			Analytics.ReportFirstTimeNotificationPrompt(NotificationsEnabled);
        }

        // Runs for as long as the object lives. Time is unscaled, so a zero time scale does not
        // stall it. Example: with a 3600-second period and an 86400-second delay, the reminder
        // keeps firing about a day after the most recent check.
        while( true ) {
            EnqueueAbsentUserNotifications();
            
            float timer = 0.0f;
            while( timer < absentUserNotificationsCheckPeriod ) {
                yield return null;
                timer += Time.unscaledDeltaTime;
            }
        }
    }

    bool initialised = false;
    protected bool Initialize()
	{
		Manager notificationsManager = Manager.Instance;

		bool status = notificationsManager.Initialize( true, 0, false );

		Debug.Log("UTNotifications Initialize: " + status);

		// Clears the app badge on each start.
		notificationsManager.SetBadge(0);
        initialised = status;
        return status;
	}

	protected void OnNotificationClicked(ReceivedNotification notification)
	{
		m_clickedNotification = notification;
		
		Debug.Log("On Notification clicked : " + notification);
	}
	
	protected void OnNotificationsReceived(IList<ReceivedNotification> receivedNotifications)
	{
		m_receivedNotifications.AddRange(receivedNotifications);
		
		Debug.Log("On Notification received: " + receivedNotifications);
	}
    
    public static void RegisterNotifications() {
        Manager.Instance.SetNotificationsEnabled(true);
        if( Manager.Instance.SetPushNotificationsEnabled(true) )
            Debug.Log("Enabled Push Notifs");
        else
            Debug.Log("Error enabling Push Notifs");
    }

    public static void UnregisterNotifications() {
        Manager.Instance.SetNotificationsEnabled(false);
        if( !Manager.Instance.SetPushNotificationsEnabled(false) )
            Debug.Log("Disabled Push Notifs");
    }

    //Must only be called from main thread
    private static void CancelNotification( string notificationId ) {
        Manager.Instance.CancelNotification(int.Parse(notificationId));
        Debug.LogFormat( Notifications.Shared, "Canceled notification {0}", notificationId );
    }
    
    //Must only be called from main thread
    private static void ScheduleNotification( string notificationId, System.DateTime fireDate, NotificationData data ) {
        CancelNotification( notificationId );

        // Random.Range with integers excludes the upper bound, so any index of AlertBodies can be
        // chosen.
        string selectedAlert = data.AlertBodies[ UnityEngine.Random.Range( 0, data.AlertBodies.Length ) ];

        print("Notif id " + notificationId);
        int id = int.Parse(notificationId);
        Manager.Instance.ScheduleNotification(fireDate, "Callarix Chef Club", selectedAlert, id);
        
        if( !string.IsNullOrEmpty( data.ActionButtonLabel ) ) {
            Debug.Log("Notif should have action button - functionality loss!!!");
        }

        // Logs the remaining time until firing, based on the local clock.
        Debug.LogFormat( Notifications.Shared, "Scheduling localnotification {0} to fire in {1}", notificationId, Formatting.FormatLongTimer( (int)(fireDate - System.DateTime.Now).TotalSeconds, 4 ) );
    }
    
    public static void ClearLivesFullNotification() {
        CancelNotification( LivesFullNotificationId );
    }
    
    public static void EnqueueLivesFullNotification( System.DateTime fireDate ) {
        // Deferred through WithShared, because the notification data lives on the instance.
        WithShared( delegate ( Notifications shared ) {
            ScheduleNotification( LivesFullNotificationId, fireDate, Notifications.Shared.livesFullNotificationData );
        } );
    }
    
    private void ClearAbsentUserNotifications() {
        for( int i = 0; i < absentUserNotifications.Length; ++i ) {
            var notification = absentUserNotifications[ i ];
            CancelNotification( notification.Id );
        }
    }

    private void EnqueueAbsentUserNotifications() {
        for( int i = 0; i < absentUserNotifications.Length; ++i ) {
            var notification = absentUserNotifications[ i ];
            ScheduleNotification( notification.Id, DateTime.Now + System.TimeSpan.FromSeconds( notification.SecondsDelayed ), notification.Data );
        }
    }

    /// <summary>
    /// Runs the callback now if the singleton exists, otherwise after its Awake.
    /// </summary>
    private static void WithShared( System.Action< Notifications > callback ) {
        if( Notifications.Shared == null )
            postAwake += callback;
        else
            callback( Notifications.Shared );
    }

}
