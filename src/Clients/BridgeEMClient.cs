/*
 * Client entity: name and device number under a Guid key, with its repository and service
 * interfaces.
 */
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.BridgeEM.Clients;

public class BridgeEMClient
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string DeviceNo { get; set; }
}

public interface IBridgeEMClientRepository : IRepository<BridgeEMClient, Guid>;

public interface IBridgeEMClientAppService;
