// Stand-in for Unity Services Core's internal component interfaces (IServiceComponent, IEnvironments).
namespace Unity.Services.Core.Internal
{
    public interface IServiceComponent { }
}

namespace Unity.Services.Core.Environments.Internal
{
    public interface IEnvironments : Unity.Services.Core.Internal.IServiceComponent
    {
        string Current { get; }
    }
}
