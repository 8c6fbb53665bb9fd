namespace PellaRen.Managers.ZensalioDataStatistics
{
    /// <summary>
    /// The buffer a Marshallable writes itself to and reads itself from. Nothing implements
    /// Marshallable yet, so the buffer has no members.
    /// </summary>
    public class ByteBuffer
    {
    }
}
