/*
 * Bodies for entering, paying for and leaving parking; each one names only the licence plate.
 */
namespace API.Dtos;
public class EnterParkingSessionDto
{
    public string LicensePlate { get; set; } = string.Empty;
}

public class PayForParkingDto
{
    public string LicensePlate { get; set; } = string.Empty;
}

public class ExitParkingSessionDto
{
    public string LicensePlate { get; set; } = string.Empty;
}
