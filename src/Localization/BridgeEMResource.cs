/*
 * Marker type naming the localization resource; it has no members.
 */
namespace Zalvotia.Ics.BridgeEM.Localization;

public class BridgeEMResource;
