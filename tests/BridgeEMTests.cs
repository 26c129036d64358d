/*
 * Integration tests that start the whole app on a fresh SQLite file and call the app services and
 * caches directly. One covers client CRUD, the device cache, settings and refused permissions. The
 * other seeds records and cache entries, then checks time and alarm filtering by permission and
 * the work-time list.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Caching;
using Xunit;
using Zalvotia.Ics.BridgeEM.Clients;
using Zalvotia.Ics.BridgeEM.Clients.Ctos;
using Zalvotia.Ics.BridgeEM.EntityFrameworkCore;
using Zalvotia.Ics.BridgeEM.Enums;
using Zalvotia.Ics.BridgeEM.Records;
using Zalvotia.Ics.BridgeEM.Records.Ctos;
using Zalvotia.Ics.BridgeEM.Records.Dtos;

namespace Zalvotia.Ics.BridgeEM.Tests;

public class BridgeEMTests
{
    /// <summary>
    /// A new temporary file per call gives each test an empty database, which Program's
    /// EnsureCreated fills with tables.
    /// </summary>
    static IServiceProvider Start() => new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        b.UseSetting("ConnectionStrings:Default", $"Data Source={Path.GetTempFileName()}")).Services.CreateScope().ServiceProvider;

    [Fact]
    public async Task Clients_settings_and_device_cache()
    {
        var services = Start();
        var service = services.GetService<BridgeEMClientAppService>();
        var devices = services.GetService<IDistributedCache<BridgeEMClientCto>>();
        var a = await service.CreateAsync(new() { Name = "A", DeviceNo = "D-1" });
        var b = await service.CreateAsync(new() { Name = "B", DeviceNo = "E-2" });
        // Only A's "D-1" matches the partial number "D-", while GetAllListAsync returns both
        // clients.
        Assert.Equal("A", (await service.GetListAsync(new() { DeviceNo = "D-" })).Items.Single().Name);
        Assert.Equal(2, (await service.GetAllListAsync()).Items.Count);

        await service.UpdateAsync(a.Id, new() { Name = "A2", DeviceNo = "D-1" });
        // Updating a client must refresh its device cache entry, keyed by device number, with the
        // new name.
        Assert.Equal("A2", (await devices.GetAsync("D-1")).Name);
        await service.SaveSettingAsync(new() { ClientId = a.Id, WindLimit = 12 });
        var setting = await service.GetSettingAsync(a.Id);
        Assert.Equal(("A2", 12.0), (setting.ClientName, setting.WindLimit));
        setting = await service.GetSettingAsync(b.Id);
        Assert.Equal((b.Id, "B"), (setting.ClientId, setting.ClientName));

        await service.DeleteAsync(a.Id);
        // Deleting clears the cache entry, and the deleted client's settings then fail as not
        // found.
        Assert.Null(await devices.GetAsync("D-1"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetSettingAsync(a.Id));

        // With no names granted, deletes and setting saves are refused, yet GetAsync still
        // succeeds.
        services.GetService<IConfiguration>()["GrantedPermissions"] = "";
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.DeleteAsync(b.Id));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.SaveSettingAsync(new()));
        Assert.Equal("B", (await service.GetAsync(b.Id)).Name);
    }

    [Theory, InlineData(true), InlineData(false)]
    public async Task Records_and_counts(bool viewAlarm)
    {
        var services = Start();
        // Granting only the record permission hides alarm records from the full lists.
        if (!viewAlarm)
            services.GetService<IConfiguration>()["GrantedPermissions"] = "Ics.BridgeEM.BridgeEMRecord";
        var clientId = Guid.NewGuid();
        var now = DateTime.Now;
        var db = services.GetService<BridgeEMDbContext>();
        BridgeEMRecord Record(Guid id, int minutesAgo, double wind, BridgeEMRecordAlarmState state = 0) =>
            new() { ClientId = id, RecordTime = now.AddMinutes(-minutesAgo), Wind = wind, AlarmState = state };
        // The client gets records 10, 50 and 120 minutes old with winds 2, 1 and 3, and only the
        // first is alarmed; wind 4 belongs to another client.
        db.AddRange(Record(clientId, 10, 2, BridgeEMRecordAlarmState.告警), Record(clientId, 50, 1), Record(clientId, 120, 3), Record(Guid.NewGuid(), 0, 4));
        await db.SaveChangesAsync();
        await services.GetService<IDistributedCache<BridgeEMRecordDto, Guid>>().SetAsync(clientId, new() { Wind = 5, AlarmState = BridgeEMRecordAlarmState.告警 });
        await services.GetService<IDistributedCache<BridgeEmWorkTimeCto, Guid>>().SetAsync(clientId, new() { Main1PosCount = 7, WhWidPosCount = 8 });
        var service = services.GetService<BridgeEMRecordAppService>();

        async Task<double[]> Winds(BridgeEMRecordGetListInput input) => (await service.GetListAsync(input)).Items.Select(x => x.Wind).Order().ToArray();
        Assert.Equal(viewAlarm ? [1.0, 2, 3] : [1.0, 3], await Winds(new() { ClientId = clientId }));
        // Only the 50-minute record lies between 60 and 20 minutes ago.
        Assert.Equal(1, (await Winds(new() { ClientId = clientId, StartTime = now.AddHours(-1), EndTime = now.AddMinutes(-20) })).Single());
        Assert.Equal(viewAlarm ? [2.0] : [], await Winds(new() { OnlyAlarm = true }));
        // Under both permission sets, the min list gives the 50- and 10-minute records in that
        // order, without the 120-minute one.
        Assert.Equal([1.0, 2], (await service.GetMinListAsync(new() { ClientId = clientId })).Items.Select(x => x.Wind));
        Assert.Equal(viewAlarm ? ["Alarm 1"] : [], (await service.GetAlarmTypeListAsync(new())).Items.Select(x => $"{x.Name} {x.Count}"));
        // The cached wind-5 record comes back from both calls only when alarms are visible;
        // x?.Wind lets either call return null.
        Assert.Equal(viewAlarm ? 2 : 0, new[] { await service.GetCurrentAsync(clientId), await service.GetTimeReport(clientId) }.Count(x => x?.Wind == 5));
        // The eight counters come back in property order with fixed names: 7 and 8 from the cache,
        // zero elsewhere.
        Assert.Equal("Main hoist 1 7,Long travel 1 0,Cross travel 1 0,Main hoist 2 0,Long travel 2 0,Cross travel 2 0,Whole long travel 0,Whole cross travel 8",
            string.Join(",", (await service.GetWorkTimeListAsync(new() { ClientId = clientId })).Items.Select(x => $"{x.Name} {x.Count}")));
        // An uncached client still gets all eight entries, each zero.
        Assert.Equal(8, (await service.GetWorkTimeListAsync(new() { ClientId = Guid.NewGuid() })).Items.Count(x => x.Count == 0));
    }
}
