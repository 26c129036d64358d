/*
 * Empty ABP module that Program passes to AddApplicationAsync as the root.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.BridgeEM;

public class BridgeEMApplicationModule : AbpModule;
