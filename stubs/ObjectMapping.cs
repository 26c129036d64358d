// Stand-in for ABP's Volo.Abp.ObjectMapping, handed on to Mapster.
using Mapster;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.ObjectMapping;

public interface IObjectMapper
{
    /// <summary>
    /// No specific ABP mapper registrations are looked up first here.
    /// </summary>
    TDestination Map<TSource, TDestination>(TSource source) => source.Adapt<TSource, TDestination>();
    TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => source.Adapt(destination);
}

public class ObjectMapper : IObjectMapper, ITransientDependency;
