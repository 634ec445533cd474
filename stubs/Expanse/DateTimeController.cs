// Stand-in for Expanse's DateTimeController: the sky's date, time and place.
using UnityEngine;

namespace Expanse
{
    public class DateTimeController : MonoBehaviour
    {
        public TimeValue m_timeLocal = new TimeValue();
        public float m_timeUTCOffset;
        public float m_latitude;
        public float m_longitude;
    }
}
