/// <summary>
/// Holds four mutable doubles in public fields, either set together through the four-argument
/// constructor or left at zero by the parameterless one.
/// </summary>
public class Quadruple
{
    public double FirstValue;
    public double SecondValue;

    public double ThirdValue;

    public double FourthValue;

    /// <summary>
    /// Arguments come in first, third, second, fourth order, so Quadruple(1, 3, 2, 4) sets
    /// SecondValue to 2 and ThirdValue to 3.
    /// </summary>
    public Quadruple(double firstValue, double thirdValue, double secondValue, double fourthValue)
    {
        this.FirstValue = firstValue;
        this.ThirdValue = thirdValue;
        this.SecondValue = secondValue;
        this.FourthValue = fourthValue;
    }
    public Quadruple() { }
}
