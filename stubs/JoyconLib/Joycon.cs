// Stand-in for JoyconLib's Joycon: one controller; its stick at rest (x, y).
public class Joycon
{
    public float[] GetStick() => new float[2];
}
