// Stand-in for the push notification SDK: local notifications are kept in a list.
using System.Collections.Generic;

public static class XGPush
{
    static readonly List<string> notifications = new List<string>();

    public static IReadOnlyList<string> Notifications
    {
        get { return notifications; }
    }

    public static int LocalNotification(string args)
    {
        notifications.Add(args);
        return 0;
    }

    public static int ClearLocalNotification()
    {
        notifications.Clear();
        return 0;
    }
}
