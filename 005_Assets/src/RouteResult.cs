public partial class RouteResult
{
    public int Code;
    public string Status;
    public int Total;

    public string Summary;
    /// <summary>
    /// Array order and each step's Sequence value are separate; nothing here keeps the two in step.
    /// </summary>
    public RouteStep[] Steps;

    public class RouteStep
    {
        public string Name;
        public string Mode;
        public string Direction;
        public string Reference;
        public string Destination;
        public int Sequence;
        /// <summary>
        /// Keeps latitude and longitude as doubles, without the float narrowing PlaceResult applies
        /// to Location.
        /// </summary>
        public Coordinate Position;
        public StepInstruction Instruction;
        public string[] Lanes;
        public StepTiming Timing;
    }
    public partial class Coordinate
    {
        public double Latitude;
        public double Longitude;
    }
    public class StepInstruction
    {
        public string Text;
    }
    /// <summary>
    /// Days, Hours and Minutes are independent ints. No code here carries 90 minutes over into 1
    /// hour 30.
    /// </summary>
    public class StepTiming
    {
        public string Name;
        public int Days;
        public int Hours;
        public int Minutes;
    }
}
