// Stands in for the backend web service's transmitter table: the device at a site that reads its tanks' sensors and
// reports their levels, with its battery and signal as last reported. Kept in memory, seeded from seed.json.
namespace RendaNix.Server;

public partial class Store
{
    public List<Transmitter> Transmitters { get; set; } = new();
    /// <summary>The transmitter that lists the tank, or that the tank names.</summary>
    public Transmitter TransmitterOf(Tank t) => Transmitters.Find(d => d.Tanks.Contains(t.TankID) || d.TransmittalID == t.TransmittalID);
}

public class Transmitter
{
    public string TransmittalID { get; set; }
    /// <summary>The TankIDs whose sensors it reads.</summary>
    public List<string> Tanks { get; set; } = new();
    public string BatteryType { get; set; }
    public double BatteryVoltage { get; set; }
    /// <summary>Voltage at or below which the battery is low, and critical.</summary>
    public double BatteryLow { get; set; }
    public double BatteryCritical { get; set; }
    public double AuxVoltage { get; set; }
    /// <summary>Cellular signal quality, 0 (none) to 31.</summary>
    public int SignalStrength { get; set; }

    public string BatteryStatus => BatteryVoltage <= BatteryCritical ? "Critical" : BatteryVoltage <= BatteryLow ? "Low" : "Good";
}
