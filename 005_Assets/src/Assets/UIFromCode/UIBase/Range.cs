/*
 * Holds a minimum, middle and maximum, and the shorter constructors derive the middle: Range(10)
 * gives 0, 5, 10 and Range(2, 6) gives 2, 4, 6.
 */
namespace UIFromCode
{
	public struct Range {
        public float Min;
        public float Middle;
        public float Max;

        public Range(float max) : this(0, max * 0.5f, max) { }
        public Range(float min, float max) : this(min, (min + max) * 0.5f, max) { }
        public Range(float min, float middle, float max) {
            Min = min;
            Middle = middle;
            Max = max;
        }
    }
}
