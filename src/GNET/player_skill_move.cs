namespace GNET
{
    /// <summary>
    /// Position report of a move made by a skill: the fields of player_move under its own number.
    /// </summary>
    public class player_skill_move : player_move
    {
        public override uint Type { get { return 2; } }
    }
}
