// Stand-in for Mirror's MessageBase: a network message writes and reads its own fields.
namespace Mirror
{
    public abstract class MessageBase
    {
        /// <summary>
        /// Empty here, so a message carries fields only if it overrides these; Mirror's weaver
        /// writes public fields.
        /// </summary>
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }
}
