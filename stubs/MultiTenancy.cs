// Stand-in for ABP's Volo.Abp.MultiTenancy: this back end serves one tenant.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy;

public interface ICurrentTenant
{
    IDisposable Change(Guid? id) => null;
}

public class CurrentTenant : ICurrentTenant, ITransientDependency;
