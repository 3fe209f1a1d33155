/*
 * Static helpers schedule a notification with the app icon, a fixed color and the message icon
 * after a delay in seconds, or cancel every pending one. The TimeSpan overload converts its delay
 * to seconds and forwards it to the float overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.SimpleAndroidNotifications;

// Sends and clears the Android notifications
public class Notifications : MonoBehaviour {

    private static Notifications instance;

    void Awake() {
		instance = this;
    }

    public static void Send(TimeSpan delay, string title, string message, int? badgeNumber = null) {
        Send((float)delay.TotalSeconds, title, message, badgeNumber);
    }

    public static void Send(float delay, string title, string message, int? badgeNumber = null) {
        Debug.Log("Android notification queued");
        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(delay), title, message, new Color(0.075f, 0.8f, 0.91f), NotificationIcon.Message);
    }

    public static void Clear() {
        NotificationManager.CancelAll();
    }

    /// <summary>
    /// Waits in unscaled real time, so a changed time scale does not stretch the delay, then only
    /// logs the notification.
    /// </summary>
    static IEnumerator DEV_DelayEditorNotification(float delay, string title, string message) {
        yield return new WaitForSecondsRealtime(delay);
        Debug.LogFormat("Notification fired with a delay of {0} seconds:\n{1} {2}", delay, title, message);
    }
}
