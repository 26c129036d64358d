/*
 * Client request and response shapes: output adds the Id to the create-update fields, the list
 * filter takes a device number, and a client's settings hold three limits, plus its name when
 * read.
 */
namespace Zalvotia.Ics.BridgeEM.Clients.Dtos;

public class CreateUpdateBridgeEMClientDto
{
    public string Name { get; set; }
    public string DeviceNo { get; set; }
}

public class BridgeEMClientDto : CreateUpdateBridgeEMClientDto
{
    public Guid Id { get; set; }
}

public class BridgeEMClientGetListInput
{
    public string DeviceNo { get; set; }
}

public class UpdateBridgeEMClientSettingDto
{
    public Guid ClientId { get; set; }
    public double WindLimit { get; set; }
    public double Main1WLimit { get; set; }
    public double Main2WLimit { get; set; }
}

public class BridgeEMClientSettingDto : UpdateBridgeEMClientSettingDto
{
    public string ClientName { get; set; }
}
