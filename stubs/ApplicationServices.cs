// Stand-in for ABP's Volo.Abp.Ddd.Application and permission checks: GrantedPermissions lists the granted names.
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Application.Services;

public class PermissionChecker(IConfiguration configuration) : ITransientDependency
{
    /// <summary>
    /// Grants come only from the comma-separated GrantedPermissions setting, not from ABP's
    /// permission store.
    /// </summary>
    public Task<bool> IsGrantedAsync(string name) =>
        Task.FromResult(configuration["GrantedPermissions"]?.Split(',').Contains(name) == true);
}

public abstract class ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(IRepository<TEntity, TKey> repository) : ITransientDependency
{
    protected IRepository<TEntity, TKey> Repository => repository;
    protected virtual string GetPolicyName { get; set; }
    protected virtual string GetListPolicyName { get; set; }
    protected Type LocalizationResource { get; set; }
    protected Type ObjectMapperContext { get; set; }
    protected IObjectMapper ObjectMapper => Service<IObjectMapper>();
    protected PermissionChecker AuthorizationService => Service<PermissionChecker>();
    protected IStringLocalizer L => Service<IStringLocalizerFactory>().Create(LocalizationResource);
    protected AsyncQueryableExecuter AsyncExecuter => repository.AsyncExecuter;
    T Service<T>() => repository.ServiceProvider.GetRequiredService<T>();

    protected async Task CheckPolicyAsync(string policyName)
    {
        if (policyName != null && !await AuthorizationService.IsGrantedAsync(policyName))
            throw new UnauthorizedAccessException(policyName);
    }

    public virtual async Task<TEntityDto> GetAsync(TKey id)
    {
        await CheckPolicyAsync(GetPolicyName);
        return ObjectMapper.Map<TEntity, TEntityDto>(await repository.GetAsync(id));
    }

    public virtual async Task<ListResultDto<TEntityDto>> GetListAsync(TGetListInput input)
    {
        await CheckPolicyAsync(GetListPolicyName);
        // Returns every row in a ListResultDto with no count, sorting or paging, unlike ABP's
        // PagedResultDto result.
        return new(await MapToGetListOutputDtosAsync(await AsyncExecuter.ToListAsync(await CreateFilteredQueryAsync(input))));
    }

    protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => repository.GetQueryableAsync();

    protected virtual Task<List<TEntityDto>> MapToGetListOutputDtosAsync(List<TEntity> entities) =>
        Task.FromResult(entities.Select(ObjectMapper.Map<TEntity, TEntityDto>).ToList());
}

public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(IRepository<TEntity, TKey> repository)
    : ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(repository)
{
    protected virtual string CreatePolicyName { get; set; }
    protected virtual string UpdatePolicyName { get; set; }
    protected virtual string DeletePolicyName { get; set; }

    public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
    {
        await CheckPolicyAsync(CreatePolicyName);
        return ObjectMapper.Map<TEntity, TEntityDto>(await Repository.InsertAsync(ObjectMapper.Map<TCreateInput, TEntity>(input)));
    }

    public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
    {
        await CheckPolicyAsync(UpdatePolicyName);
        return ObjectMapper.Map<TEntity, TEntityDto>(await Repository.UpdateAsync(ObjectMapper.Map(input, await Repository.GetAsync(id))));
    }

    public virtual async Task DeleteAsync(TKey id)
    {
        await CheckPolicyAsync(DeletePolicyName);
        // A missing id throws KeyNotFoundException through the repository, where ABP's delete by
        // id returns quietly.
        await Repository.DeleteAsync(id);
    }
}
