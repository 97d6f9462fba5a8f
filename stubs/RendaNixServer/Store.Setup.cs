// Stands in for the backend web service's database, the part behind setting up sites and tanks: a site's device
// (serial number, transmittal, communication mode, equipment type), a tank's geometry, battery and calibration, the
// battery types, the sensors' factory calibration factors and the 5A devices' transmittal IDs.
namespace RendaNix.Server;

public partial class Store
{
    public List<BatteryType> BatteryTypes { get; set; } = new();
    /// <summary>Level sensors and their factory calibration factors, by serial number.</summary>
    public List<Sensor> Sensors { get; set; } = new();
    /// <summary>5A devices: the serial number after "5A" and the transmittal ID it reports under.</summary>
    public List<Device5A> Devices5A { get; set; } = new();
}

public partial class Site
{
    public bool Active { get; set; } = true;
    public string SerialNumber { get; set; } = "";
    public string TransmittalID { get; set; } = "";
    /// <summary>10 Ethernet, 8 GSM, 12 CDMA, 2 satellite.</summary>
    public int CommunicationModeID { get; set; }
    /// <summary>24 TCP/IP, 21 other.</summary>
    public int EquipmentTypeID { get; set; }
    public string CustomerSiteID { get; set; } = "";
    public string CellPhoneNumber { get; set; } = "";
    public string Note { get; set; }
    /// <summary>The user who set the site up; the site's first tank is given to that user.</summary>
    public string AddedBy { get; set; }
}

public partial class Tank
{
    public bool Active { get; set; } = true;
    /// <summary>0 vertical flat bottom, 1 vertical cone bottom, 2 horizontal flat ends, 3 horizontal dome ends, 4 cone,
    /// 5 irregular, 6 obround horizontal type 2, 7 rectangle, 9 obround horizontal type 1, 10 obround vertical type 1.</summary>
    public int TankTypeID { get; set; }
    public string TransmittalID { get; set; }
    public string CustomerTankID { get; set; } = "";
    public string ContactName { get; set; } = "";
    public bool ConeGallons { get; set; }
    public int BatteryID { get; set; }
    public string SensorSerialNumber { get; set; }
    public int SensorType { get; set; }
    /// <summary>What the device shows: 0 inches, 2 counts, 3 gallons, 5 percent.</summary>
    public int Scale { get; set; }
    /// <summary>Calibration: the sensor's count at an empty tank, its count at a known level, and that level in inches.</summary>
    public double ZeroCount { get; set; }
    public double SpanCount { get; set; }
    public double SpanInches { get; set; }
    /// <summary>1 once calibrated (a span of counts over a level above zero), else 0.</summary>
    public int CalibrationStatus { get; set; }
    public double? GpsLat { get; set; }
    public double? GpsLong { get; set; }

    /// <summary>Sets the calibration; false (and nothing set) unless the counts span a level above zero or all three are zero (not calibrated).</summary>
    public bool Calibrate(double zero, double span, double inches)
    {
        bool calibrated = span != zero && inches > 0;
        if (!calibrated && (zero != 0 || span != 0 || inches != 0)) return false;
        (ZeroCount, SpanCount, SpanInches, CalibrationStatus) = (zero, span, inches, calibrated ? 1 : 0);
        return true;
    }

    /// <summary>Height, shape, capacity (231 cubic inches a gallon) and default zone limits from the geometry's dimensions in inches.</summary>
    public void SetGeometry(int type, double height, double diameter, double top, double bottom, double cone, double length, double coneGallons, double width)
    {
        static double Circle(double d) => Math.PI * d * d / 4;
        static double Frustum(double d1, double d2, double h) => Math.PI * h * (d1 * d1 + d1 * d2 + d2 * d2) / 12;
        static double Obround(double across, double round) => Circle(round) + Math.Max(0, across - round) * round;
        bool horizontal = type is 2 or 3 or 6 or 9;
        double cubic = type switch
        {
            0 => Circle(diameter) * height,
            1 => Circle(top) * Math.Max(0, height - cone) + Frustum(top, bottom, cone),
            2 or 3 => Circle(diameter) * length,
            4 => Frustum(top, bottom, height),
            6 => Obround(width, diameter) * length,
            7 => length * width * height,
            9 => Obround(diameter, height) * length,
            10 => Obround(width, diameter) * height,
            _ => 0,
        };
        (TankTypeID, Shape, HeightInches) = (type, horizontal ? "Horizontal" : "Vertical", type is 2 or 3 or 6 ? diameter : height);
        CapacityGallons = Math.Round(cubic / 231 + (type == 3 ? coneGallons : 0));
        (MaxFillGallons, FullGallons, LowGallons, CriticalGallons, HeelGallons) =
            (CapacityGallons * .95, CapacityGallons * .9, CapacityGallons * .25, CapacityGallons * .1, CapacityGallons * .02);
    }
}

public class BatteryType
{
    public int BatteryID { get; set; }
    public string BatteryType1 { get; set; }
}

public class Sensor
{
    public string SerialNumber { get; set; }
    /// <summary>Factory factors: the count at zero, the count at the reference level, and the reference level (inches of water over 10).</summary>
    public double Co { get; set; }
    public double Cm { get; set; }
    public double Rm { get; set; }
}

public class Device5A
{
    public string SerialNumber5A { get; set; }
    public string TransmittalID { get; set; }
}
