/*
 * Serves create, read, update, delete and listing for clients through the framework's CRUD base
 * class, adding a device-number filter and an unpaged full list. Per-client settings live only in
 * the distributed cache, keyed by client id, and expire one day after each save. Reading settings
 * joins that cache entry with the client's current name from the repository.
 */
using Zalvotia.Ics.BridgeEM.Clients.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Caching.Distributed;

namespace Zalvotia.Ics.BridgeEM.Clients;

public class BridgeEMClientAppService : CrudAppService<BridgeEMClient, BridgeEMClientDto, Guid, BridgeEMClientGetListInput, CreateUpdateBridgeEMClientDto, CreateUpdateBridgeEMClientDto>, IBridgeEMClientAppService
{
    private readonly IBridgeEMClientRepository _repository;
    private readonly IDistributedCache<BridgeEMClientSettingDto, Guid> _settingCache;

    protected override string CreatePolicyName { get; set; } = "Ics.BridgeEM.BridgeEMClient.Create";
    protected override string UpdatePolicyName { get; set; } = "Ics.BridgeEM.BridgeEMClient.Update";
    protected override string DeletePolicyName { get; set; } = "Ics.BridgeEM.BridgeEMClient.Delete";

    public BridgeEMClientAppService(IBridgeEMClientRepository repository,
        IDistributedCache<BridgeEMClientSettingDto, Guid> settingCache) : base(repository)
    {
        _repository = repository;
        _settingCache = settingCache;
    }

    /// <summary>
    /// Adds a substring match on DeviceNo only when the input is non-blank, so a filter of "12"
    /// matches "A123".
    /// </summary>
    protected override async Task<IQueryable<BridgeEMClient>> CreateFilteredQueryAsync(BridgeEMClientGetListInput input)
    {
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(!input.DeviceNo.IsNullOrWhiteSpace(), x => x.DeviceNo.Contains(input.DeviceNo));
    }

    public virtual async Task<ListResultDto<BridgeEMClientDto>> GetAllListAsync()
    {
        var data = await _repository.GetListAsync();
        return new ListResultDto<BridgeEMClientDto>(await MapToGetListOutputDtosAsync(data));
    }

    public virtual async Task<BridgeEMClientSettingDto> SaveSettingAsync(UpdateBridgeEMClientSettingDto input)
    {
        await CheckPolicyAsync(UpdatePolicyName);
        var dto = ObjectMapper.Map<UpdateBridgeEMClientSettingDto, BridgeEMClientSettingDto>(input);
        // After a day the entry expires, and GetSettingAsync then returns a default settings
        // object instead of the saved one.
        await _settingCache.SetAsync(input.ClientId, dto, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1) });
        return dto;
    }

    public virtual async Task<BridgeEMClientSettingDto> GetSettingAsync(Guid id)
    {
        // Loading the client first makes an unknown id fail through the repository before the
        // cache is read.
        var client = await _repository.GetAsync(id);
        var dto = await _settingCache.GetAsync(id);
        if (dto is null)
        {
            dto = new BridgeEMClientSettingDto { ClientId = id };
        }
        // The name always comes from the stored client, replacing any name held in the cached
        // settings.
        dto.ClientName= client.Name;
        return dto;
    }

}
