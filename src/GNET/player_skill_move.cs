using UnityEngine;
using GNET.Common;

namespace GNET
{
    /// <summary>
    /// Position report of a move made by a skill.
    /// </summary>
    public class player_skill_move : Protocol
    {
        public Vector3 pos;
        public ushort flags;
        public int timestamp;
        public ushort move_dir;
        public ushort face_dir;
        public ushort use_time;
        public ushort speed;
        public ushort move_stamp;

        public override uint Type { get { return 2; } }

        public override void Marshal(Octets os)
        {
            os.Marshal(pos.x).Marshal(pos.y).Marshal(pos.z);
            os.Marshal(flags).Marshal(timestamp).Marshal(move_dir).Marshal(face_dir);
            os.Marshal(use_time).Marshal(speed).Marshal(move_stamp);
        }
    }
}
