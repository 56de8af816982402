/*
 * Wraps Android Java calls for Unity. Storage paths come from a Java helper that InitAndroidUtils
 * sets up once. Local notifications are scheduled and cancelled through a separate Java controller
 * class, opened anew on each call. The path getters depend on InitAndroidUtils having run first,
 * because they use the static class reference it fills. The notification methods need no setup and
 * dispose their Java class handle when done.
 */
namespace PRIDALIN.DQ2{
using UnityEngine;

#region TinyPlugin ------------------

public static class TinyPlugin
{
    /// <summary>
    /// Stays null until InitAndroidUtils assigns it, and both path getters call through it.
    /// </summary>
    static AndroidJavaClass TinyPluginClass;
    static AndroidJavaClass UnityJavaClass;
    static AndroidJavaObject UnityJavaContext;
    const string Android_Notif_FullClassName = "com.hippogames.simpleandroidnotifications.Controller";

    public static void InitAndroidUtils()
    {
        UnityJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // Fetches the current Unity activity, which is passed to the helper's Init as its context.
        UnityJavaContext = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
        TinyPluginClass = new AndroidJavaClass("brinorel.tinyplug.TinyPlug");
        TinyPluginClass.CallStatic("Init",UnityJavaContext);
    }

    public static string GetInternalPath()
    {
        string path = TinyPluginClass.CallStatic<string>("GetInternalPath",new object[]{});
        return path;
    }

    public static string GetExternalPath()
    {
        string path = TinyPluginClass.CallStatic<string>("GetExternalPath",new object[]{});
        return path;
    }

    public static void Android_Notif_Schedule (int Id, float DelayInSeconds, string Title, string Message, string SmallIcon = "icon", string LargeIcon = "app_icon")
    {
        using(AndroidJavaClass notificationManager = new AndroidJavaClass(Android_Notif_FullClassName))
            {
            bool AlertOnlyOnce = true;
            bool RepeatKeyboard = true;
            bool EnableAutoCancel = true;
            string ActivityToOpen = "com.unity3d.player.UnityPlayerActivity";
            long delay = (long) DelayInSeconds * 1000;
            // The three flags are sent as 1 or 0, and the color argument is white packed by
            // ColotToInt.
            notificationManager.CallStatic("SetNotification", Id, delay, Title, Message, Message,
                AlertOnlyOnce ? 1 : 0, RepeatKeyboard ? 1 : 0, EnableAutoCancel ? 1 : 0,
                LargeIcon, SmallIcon, ColotToInt(Color.white), ActivityToOpen);
            }
    }

    public static void Android_Notif_Cancel (int id)
    {
        using (AndroidJavaClass notificationManager = new AndroidJavaClass(Android_Notif_FullClassName))
            {
            notificationManager.CallStatic("CancelNotification", id);
            }
    }

    public static void Android_Notif_Clear ()
    {
        using (AndroidJavaClass notificationManager = new AndroidJavaClass(Android_Notif_FullClassName))
            {
            notificationManager.CallStatic("CancelAllNotifications");
            }
    }

    /// <summary>
    /// Packs red, green and blue into one 0xRRGGBB int and drops alpha, so white gives
    /// 255&lt;&lt;16 + 255&lt;&lt;8 + 255 = 16777215.
    /// </summary>
    public static int ColotToInt(Color C)
    {
        int i;
        Color32 c32 = C;
        i = (c32.r << 16) + (c32.g << 8) + (c32.b << 0);
        return i;
    }

}
#endregion TinyPlugin ------------------
}
