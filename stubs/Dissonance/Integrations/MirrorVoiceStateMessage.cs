// Stand-in for Dissonance's Mirror integration (Dissonance.Integrations.MirrorIgnorance): the message that carries a
// player's voice state through the game's Mirror session (its name, whether it is in the session and speaking).
using Mirror;

namespace Dissonance.Integrations.MirrorIgnorance
{
    public class MirrorVoiceStateMessage : MessageBase
    {
        public string PlayerName;
        public bool Present;
        public bool Speaking;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WriteString(PlayerName);
            writer.WriteInt32((Present ? 1 : 0) | (Speaking ? 2 : 0));
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerName = reader.ReadString();
            var state = reader.ReadInt32();
            Present = (state & 1) != 0;
            Speaking = (state & 2) != 0;
        }
    }
}
