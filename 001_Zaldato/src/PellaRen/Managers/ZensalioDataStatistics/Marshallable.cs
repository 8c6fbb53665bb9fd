/*
 * Contract for objects that measure, write and read themselves via ByteBuffer.
 */
namespace PellaRen.Managers.ZensalioDataStatistics
{
    public interface Marshallable
    {

        int size();

        ByteBuffer marshall(ByteBuffer @out);

        void unmarshall(ByteBuffer @in);
    }
}
