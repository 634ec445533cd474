/*
 * Mutable generic pair and triple whose public fields are set by the constructor; VertexLookUp
 * uses them for vertex ranges and for split composite keys.
 */
namespace WelmeTor.Integration.Unity
{
    public class Tuple2<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;

        public Tuple2(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
    
    
    public class Tuple3<T1, T2, T3>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public Tuple3(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }
}
