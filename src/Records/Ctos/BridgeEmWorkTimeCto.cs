/*
 * Eight counters per client that the tests cache by client Id and expect listed in this order.
 */
namespace Zalvotia.Ics.BridgeEM.Records.Ctos;

public class BridgeEmWorkTimeCto
{
    public int Main1PosCount { get; set; }
    public int Leng1PosCount { get; set; }
    public int Wid1PosCount { get; set; }
    public int Main2PosCount { get; set; }
    public int Leng2PosCount { get; set; }
    public int Wid2PosCount { get; set; }
    public int WhLengPosCount { get; set; }
    public int WhWidPosCount { get; set; }
}
