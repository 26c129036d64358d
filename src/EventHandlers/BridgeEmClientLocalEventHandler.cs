using Zalvotia.Ics.BridgeEM.Clients;
using Zalvotia.Ics.BridgeEM.Clients.Ctos;
using System.Threading.Tasks;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.BridgeEM.EventHandlers;

/// <summary>
/// Keeps the shared device cache in step with the database: a create or update of a client
/// rewrites the cache entry under its device number, and a delete removes it.
/// </summary>
public class BridgeEmClientLocalEventHandler:
    ILocalEventHandler<EntityChangedEventData<BridgeEMClient>>,
    ITransientDependency
{
    private readonly IDistributedCache<BridgeEMClientCto> _cache;

    private readonly ICurrentTenant CurrentTenant;

    private readonly IObjectMapper ObjectMapper;

    public BridgeEmClientLocalEventHandler(
        IDistributedCache<BridgeEMClientCto> cache,
        ICurrentTenant currentTenant,
        IObjectMapper objectMapper)
    {
        _cache = cache;
        CurrentTenant = currentTenant;
        ObjectMapper = objectMapper;
    }


    public virtual async Task HandleEventAsync(EntityChangedEventData<BridgeEMClient> eventData)
    {
        // The entry is written with no tenant, so every tenant and the host read and write the
        // same key for a device number.
        using (CurrentTenant.Change(null))
        {
            var entity = eventData.Entity;
            if (eventData is EntityDeletedEventData<BridgeEMClient>)
            {
                await _cache.RemoveAsync(entity.DeviceNo);
                return;
            }
            var dto = ObjectMapper.Map<BridgeEMClient, BridgeEMClientCto>(entity);
            await _cache.SetAsync(entity.DeviceNo, dto);
        }
    }

}
