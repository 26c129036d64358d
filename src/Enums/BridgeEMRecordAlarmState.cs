/*
 * Record alarm states; the first, value 0, is the default.
 */
namespace Zalvotia.Ics.BridgeEM.Enums;

public enum BridgeEMRecordAlarmState
{
    无告警,
    预警,
    告警
}
