// Stand-in for the NAppUpdate update framework, which no registry here serves: the client only
// names these types and calls none of their members.
namespace NAppUpdate.Framework.Sources
{
    public interface IUpdateSource { }

    public class SimpleWebSource : IUpdateSource { }
}
