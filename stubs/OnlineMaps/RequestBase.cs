// Stand-in for the Online Maps core's web-service request base (absent from the repository).
public abstract partial class RequestBase
{
}
