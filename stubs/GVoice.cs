// Stand-in for the voice chat SDK: rooms, mic, speaker and open id; join/quit handlers fire from Update.
using System.Collections.Generic;

public static class GVoice
{
    public delegate void JoinRoomHandler(int code, string room, int memberId);
    public delegate void QuitRoomHandler(int code, string room, int memberId);

    public const int ErrorNoOpenId = 1;
    public const int ErrorNotInRoom = 2;

    // Kept exactly as they arrive; nothing is decoded.
    public static string Key { get; private set; }
    public static string OpenId { get; private set; }
    public static string Room { get; private set; }
    public static bool MicOpen { get; private set; }
    public static bool SpeakerOpen { get; private set; }
    public static bool ImproveMic { get; private set; }
    public static string ForeignNode { get; private set; }
    public static string ForeignNodeAddress { get; private set; }

    static JoinRoomHandler joinHandler;
    static QuitRoomHandler quitHandler;
    static int memberId;
    static int nextMemberId = 1;
    static readonly Queue<(bool join, string room, int memberId)> events = new Queue<(bool, string, int)>();

    public static int SetOpenId(string key, string openId, string room)
    {
        Key = key;
        OpenId = openId;
        return 0;
    }

    public static int JoinTeamRoom(string room)
    {
        return Join(room);
    }

    public static int AnchorJoinRoom(string room)
    {
        return Join(room);
    }

    public static int AudienceJoinRoom(string room)
    {
        return Join(room);
    }

    static int Join(string room)
    {
        if (OpenId == null)
        {
            return ErrorNoOpenId;
        }
        Room = room;
        memberId = nextMemberId++;
        events.Enqueue((true, room, memberId));
        return 0;
    }

    public static int QuitRoom()
    {
        if (Room == null)
        {
            return ErrorNotInRoom;
        }
        events.Enqueue((false, Room, memberId));
        Room = null;
        MicOpen = false;
        SpeakerOpen = false;
        return 0;
    }

    public static int OpenMic()
    {
        return SetMic(true);
    }

    public static int CloseMic()
    {
        return SetMic(false);
    }

    static int SetMic(bool open)
    {
        if (Room == null)
        {
            return ErrorNotInRoom;
        }
        MicOpen = open;
        return 0;
    }

    public static int OpenSpeaker()
    {
        return SetSpeaker(true);
    }

    public static int CloseSpeaker()
    {
        return SetSpeaker(false);
    }

    static int SetSpeaker(bool open)
    {
        if (Room == null)
        {
            return ErrorNotInRoom;
        }
        SpeakerOpen = open;
        return 0;
    }

    public static void Update()
    {
        int count = events.Count;
        for (int i = 0; i < count; ++i)
        {
            var e = events.Dequeue();
            if (e.join)
            {
                joinHandler?.Invoke(0, e.room, e.memberId);
            }
            else
            {
                quitHandler?.Invoke(0, e.room, e.memberId);
            }
        }
    }

    public static void SetJoinRoomHandler(JoinRoomHandler handler)
    {
        joinHandler = handler;
    }

    public static void SetQuitRoomHandler(QuitRoomHandler handler)
    {
        quitHandler = handler;
    }

    public static void SetImproveMic()
    {
        ImproveMic = true;
    }

    public static int SetForeignNode(string node)
    {
        ForeignNode = node;
        return 0;
    }

    public static int SetForeignNodeAddress(string address)
    {
        ForeignNodeAddress = address;
        return 0;
    }
}
