/*
 * Client cache item; the tests store it keyed by device number.
 */
using Zalvotia.Ics.BridgeEM.Clients.Dtos;

namespace Zalvotia.Ics.BridgeEM.Clients.Ctos;

public class BridgeEMClientCto : BridgeEMClientDto;
