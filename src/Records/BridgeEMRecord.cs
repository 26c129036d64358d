/*
 * Timestamped readings per client: Wind, Main1W, Main2W and an alarm state, with its repository
 * and service interfaces.
 */
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.BridgeEM.Enums;

namespace Zalvotia.Ics.BridgeEM.Records;

public class BridgeEMRecord
{
    public Guid Id { get; set; }
    public Guid ClientId { get; set; }
    public DateTime RecordTime { get; set; }
    public BridgeEMRecordAlarmState AlarmState { get; set; }
    public double Wind { get; set; }
    public double Main1W { get; set; }
    public double Main2W { get; set; }
}

public interface IBridgeEMRecordRepository : IRepository<BridgeEMRecord, Guid>;

public interface IBridgeEMRecordAppService;
