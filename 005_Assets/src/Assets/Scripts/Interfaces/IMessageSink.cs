/// <summary>
/// Single-method sink that accepts message strings from a producer.
/// </summary>
public interface IMessageSink
{
    void Receive(string message);
}
