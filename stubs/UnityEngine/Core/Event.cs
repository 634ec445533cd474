// Stand-in for UnityEngine.Event: the GUI event being handled; the player loop sends OnGUI with a Repaint event.
namespace UnityEngine
{
    public class Event
    {
        public Event(EventType type) { this.type = type; }

        public static Event current { get; internal set; }

        public EventType type { get; set; }
    }
}
