/*
 * Holds the settings for one notification: id, delay, text, icons and switches for sound,
 * vibration and light, which all default to on.
 */
using UnityEngine;
using System;

namespace Assets.SimpleAndroidNotifications
{
public class NotificationParams
{
public int Id;
public TimeSpan Delay;
public string Title;
public string Message;
public string Ticker;
public bool Sound = true;
public bool Vibrate = true;
public bool Light = true;
public NotificationIcon SmallIcon;
public Color SmallIconColor;
public string LargeIcon;
}

public enum NotificationIcon
{
Bell = 0,
Clock = 1,
Event = 2,
Heart = 3,
Message = 4,
Star = 5,
}
}
