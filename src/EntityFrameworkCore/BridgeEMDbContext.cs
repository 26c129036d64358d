/*
 * Maps clients and records onto one EF Core context and gives each entity a repository that writes
 * through it. AddDbContext registers the context per scope, so repositories resolved in one scope
 * share tracked entities.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.BridgeEM.Clients;
using Zalvotia.Ics.BridgeEM.Records;

namespace Zalvotia.Ics.BridgeEM.EntityFrameworkCore;

public class BridgeEMDbContext(DbContextOptions<BridgeEMDbContext> options) : DbContext(options)
{
    public DbSet<BridgeEMClient> BridgeEMClients => Set<BridgeEMClient>();
    public DbSet<BridgeEMRecord> BridgeEMRecords => Set<BridgeEMRecord>();
}

public class BridgeEMClientRepository(BridgeEMDbContext db, IServiceProvider serviceProvider)
    : EfCoreRepository<BridgeEMClient>(db, serviceProvider), IBridgeEMClientRepository;

public class BridgeEMRecordRepository(BridgeEMDbContext db, IServiceProvider serviceProvider)
    : EfCoreRepository<BridgeEMRecord>(db, serviceProvider), IBridgeEMRecordRepository;
