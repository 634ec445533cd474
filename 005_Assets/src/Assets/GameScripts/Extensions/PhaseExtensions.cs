/// <summary>
/// Advances an AttachmentPoint by one, wrapping value 3 back to 0.
/// </summary>
public static class PhaseExtensions
{
    public static AttachmentPoint NextPhase(this AttachmentPoint point)
    {
        int num = (int)(point + 1);
        if (num == 4)
        {
            num = 0;
        }
        return (AttachmentPoint)num;
    }
}
