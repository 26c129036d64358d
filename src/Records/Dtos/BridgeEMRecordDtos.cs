/*
 * Record shapes: the min form holds the time and three readings, and the full form adds Ids and
 * alarm state. The list filter adds OnlyAlarm to the alarm-type filter, and alarm-type results
 * pair a name with a count.
 */
using Zalvotia.Ics.BridgeEM.Enums;

namespace Zalvotia.Ics.BridgeEM.Records.Dtos;

public class BridgeEMRecordMinDto
{
    public DateTime RecordTime { get; set; }
    public double Wind { get; set; }
    public double Main1W { get; set; }
    public double Main2W { get; set; }
}

public class BridgeEMRecordDto : BridgeEMRecordMinDto
{
    public Guid Id { get; set; }
    public Guid ClientId { get; set; }
    public BridgeEMRecordAlarmState AlarmState { get; set; }
}

public class GetAlarmTypeListInputDto
{
    public Guid? ClientId { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

public class BridgeEMRecordGetListInput : GetAlarmTypeListInputDto
{
    public bool OnlyAlarm { get; set; }
}

public class BridgeEmAlarmTypeListDto
{
    public string Name { get; set; }
    public int Count { get; set; }
}
