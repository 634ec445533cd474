/// <summary>
/// Rectangle stored as an X, Y origin plus Width and Height in doubles; the parameterless
/// constructor leaves all four at zero.
/// </summary>
public class Bounds2
{
    public double X;
    public double Width;
    public double Y;
    public double Height;
    public Bounds2()
    {
    }

    public Bounds2(double x, double y, double width, double height)
    {
        this.X = x;
        this.Y = y;
        this.Width = width;
        this.Height = height;
    }
}
