// Stand-in for the Membase .NET client's configuration: the section that an app declares for the client.
// The in-memory stand-in reaches no server, so the section holds no settings.
using System.Configuration;

namespace Membase.Configuration
{
    public interface IMembaseClientConfiguration
    {
    }

    public sealed class MembaseClientSection : ConfigurationSection, IMembaseClientConfiguration
    {
    }
}
