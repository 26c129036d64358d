// Stand-in for ABP's Volo.Abp.Ddd.Application.Contracts.
namespace Volo.Abp.Application.Dtos;

public record ListResultDto<T>(IReadOnlyList<T> Items);
