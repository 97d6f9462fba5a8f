// Models of the site, tank, alert and action pages (JSON answers of the backend).
namespace RendaNix.Pages
{
    /// <summary>
    /// A single SiteID field; SiteModel adds TankID to the same key.
    /// </summary>
    public class GetSiteModel
    {
        public string SiteID { get; set; }
    }

    public class SiteModel
    {
        public string SiteID { get; set; }
        public string TankID { get; set; }
    }

    public class SiteSerialNumberModel
    {
        public string SerialNumber { get; set; }
        public string ClientID { get; set; }
        public string SiteID { get; set; }
    }

    public class SiteModelForEdit
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public string CustomerSiteID { get; set; }
        public string CellPhoneNumber { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// CommunicationModeID and EquipmentTypeID are ints, so a missing value reads as 0, while
        /// the coordinates stay strings.
        /// </summary>
        public int CommunicationModeID { get; set; }
        public int EquipmentTypeID { get; set; }
        public string sLatitude { get; set; }
        public string sLongitude { get; set; }
    }

    /// <summary>
    /// Coordinates are text here, while TankModelForEdit holds them as nullable doubles.
    /// </summary>
    public class SiteGPSModel
    {
        public string TankID { get; set; }
        public string GpsLat { get; set; }
        public string GpsLong { get; set; }
    }

    public class TankBatteryTypeModel
    {
        public int BatteryID { get; set; }
        public string BatteryType1 { get; set; }
    }

    /// <summary>
    /// Three doubles, each 0 when absent.
    /// </summary>
    public class CalibrationFactorModel
    {
        public double Co { get; set; }
        public double Cm { get; set; }
        public double Rm { get; set; }
    }

    public class GetTankSerialNumber5A
    {
        public string TransmittalID { get; set; }
    }

    public class TankModelForEdit
    {
        public string TankName { get; set; }
        public bool Active { get; set; }
        public string TransmittalID { get; set; }
        public string CustomerTankID { get; set; }
        public string ContactName { get; set; }
        public bool ConeGallons { get; set; }
        public int BatteryID { get; set; }
        public double C_Bconstant { get; set; }
        public double C_Mconstant { get; set; }
        public double C_MInchLevel { get; set; }
        /// <summary>
        /// C_Status is an int, while the other C_ fields are doubles.
        /// </summary>
        public int C_Status { get; set; }
        /// <summary>
        /// Nullable, so a tank without coordinates keeps null instead of a 0, 0 position.
        /// </summary>
        public double? GpsLat { get; set; }
        public double? GpsLong { get; set; }
    }

    public class TankWildCardModel
    {
        public string TankWildCard { get; set; }
    }

    public class AlertModel
    {
        public int AlarmID { get; set; }
        public string AlarmName { get; set; }
        public string Description { get; set; }
        public string SetPoint { get; set; }
        public string Status { get; set; }
        public string LastSetDate { get; set; }
        /// <summary>
        /// SetPoint and Status are text, while Enabled is a bool.
        /// </summary>
        public bool Enabled { get; set; }
    }

    public class ActionModel
    {
        public string ActionID { get; set; }
        public string ActionType { get; set; }
        public string ActionTypeMoreSpecific { get; set; }
        /// <summary>
        /// actionactive is a string, not a bool like Enabled on AlertModel, so its value is
        /// compared as text.
        /// </summary>
        public string actionactive { get; set; }
        public string Destination { get; set; }
        public string ActionEmailID { get; set; }
    }

    /// <summary>
    /// Base for the output identifier lists: an ID and the name shown for it, both text.
    /// </summary>
    public class OutputIdentifierModelEmail
    {
        public string OutputIdentifierID { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Report and voice add no members. They are separate types, so each list has a type of its own
    /// while sharing the two fields.
    /// </summary>
    public class OutputIdentifierModelReport : OutputIdentifierModelEmail { }
    public class OutputIdentifierModelVoice : OutputIdentifierModelEmail { }
}
