/*
 * Builds the web host: app service classes as MVC controllers, a SQLite context, JSON caches, the
 * client change handler and the ABP module. It then creates the schema and serves requests.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Zalvotia.Ics.BridgeEM;
using Zalvotia.Ics.BridgeEM.Clients;
using Zalvotia.Ics.BridgeEM.EntityFrameworkCore;
using Zalvotia.Ics.BridgeEM.EventHandlers;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
services.AddControllers(o => o.Conventions.Add(new AutoApi())).ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new AutoApi()));
services.AddDbContext<BridgeEMDbContext>((sp, o) => o.UseSqlite(sp.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
services.AddTransient(typeof(IDistributedCache<,>), typeof(DistributedCache<,>)).AddTransient(typeof(IDistributedCache<>), typeof(DistributedCache<>))
    .AddTransient<ILocalEventHandler<EntityChangedEventData<BridgeEMClient>>, BridgeEmClientLocalEventHandler>().AddLocalization();
// A missing or empty Redis:Configuration falls back to an in-memory cache that each process keeps
// on its own.
if (builder.Configuration["Redis:Configuration"] is { Length: > 0 } redis)
    services.AddStackExchangeRedisCache(o => o.Configuration = redis);
else
    services.AddDistributedMemoryCache();
var abp = await services.AddApplicationAsync<BridgeEMApplicationModule>();

var app = builder.Build();
await abp.InitializeAsync(app.Services);
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<BridgeEMDbContext>().Database.EnsureCreated();
// Example: GetListAsync on BridgeEMClientAppService answers at
// api/app/BridgeEMClientAppService/GetList, since MVC trims Async from action names.
app.MapControllerRoute("app", "api/app/{controller}/{action}");
app.Run();
