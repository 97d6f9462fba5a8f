// Models of the remote contactor pages (JSON answers of the backend).
namespace RendaNix.Pages
{
    /// <summary>
    /// Every field is a string, voltages and Enabled included, so comparing against
    /// MinimumControllerBatteryVoltage needs the text parsed first.
    /// </summary>
    public class ContactorHomePageModel
    {
        public string Name { get; set; }
        public string SiteID { get; set; }
        /// <summary>
        /// SiteIDLast4 and TankIDLast2 are fields of their own, apart from SiteID and TankID;
        /// nothing here derives them from the full IDs.
        /// </summary>
        public string SiteIDLast4 { get; set; }
        public string TankID { get; set; }
        public string TankIDLast2 { get; set; }
        public string SerialNumber { get; set; }
        public string AlarmName { get; set; }
        public string ZoneStatus { get; set; }
        public string RowColor { get; set; }
        public string LastDate { get; set; }
        public string ControllerBatteryVoltage { get; set; }
        public string MinimumControllerBatteryVoltage { get; set; }
        public string BatteryStatus { get; set; }
        public string Enabled { get; set; }
    }

    /// <summary>
    /// History rows keep DateTime as text, so sorting by that string orders by characters, not by
    /// time.
    /// </summary>
    public class ContactorHistoryPageModel
    {
        public string DateTime { get; set; }
        public string Status { get; set; }
        public string BatteryVoltage { get; set; }
        public string BatteryStatus { get; set; }
    }

    /// <summary>
    /// TimeZone is a decimal and can hold fractional offsets such as 5.5, while the coordinates
    /// stay text.
    /// </summary>
    public class ContactorDeviceForEditModel
    {
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public string sLatitude { get; set; }
        public string sLongitude { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public decimal TimeZone { get; set; }
    }

    /// <summary>
    /// Pairs an input's identifier with whether it is on; the bool stays false when the answer
    /// lacks it.
    /// </summary>
    public class RCAlertStatusModel
    {
        public string InputIdentifier { get; set; }
        public bool Enabled { get; set; }
    }

    public class SerialNumberListModel
    {
        public string SerialNumber { get; set; }
    }

    public class SitesByName
    {
        public string SiteName { get; set; }
    }

    /// <summary>
    /// Two counts, each 0 when its field is absent from the answer.
    /// </summary>
    public class RCSerialNumberCountModel
    {
        public int totalsn { get; set; }
        public int totalusedsn { get; set; }
    }

    public class RCUserInfoModel
    {
        public int ContactID { get; set; }
        public string ContactName { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string ContactEmail { get; set; }
        public string ContactCellPhoneNumber { get; set; }
        public int TaskNumber { get; set; }
        public bool Active { get; set; }
    }

    public class RCUserNameListForAvaiCheckModel
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// ActionEmailID and DisplayNamee are matched to the answer's keys by these exact names.
    /// </summary>
    public class RCUserNameListModel
    {
        public string ActionEmailID { get; set; }
        public string DisplayNamee { get; set; }
    }

    public class RCActionEditModel
    {
        public string DisplayName { get; set; }
        public string EnabledYesNo { get; set; }
    }

    public class RCDestinationInfoModel
    {
        public string DisplayName { get; set; }
        public string Cell { get; set; }
        public string Carrier { get; set; }
    }

    public class RCRecipientListModel
    {
        public string DisplayName { get; set; }
    }

    public class RCIndividualRecipientInfoModel
    {
        public string id { get; set; }
        public string info { get; set; }
    }

    /// <summary>
    /// ActionID is an int, so an answer without it leaves 0.
    /// </summary>
    public class RCCheckIfActionSetupModel
    {
        public int ActionID { get; set; }
    }

    /// <summary>
    /// Hour and Minutes are separate ints; nothing here limits them to 0-23 or 0-59.
    /// </summary>
    public class RCAutoSendModel
    {
        public string SiteCommID { get; set; }
        public string SiteID { get; set; }
        public int Hour { get; set; }
        public int Minutes { get; set; }
        public int EmgCall { get; set; }
        public bool Enabled { get; set; }
        public string OperationInfo { get; set; }
        public int IntervalGroup { get; set; }
    }

    public class RCOutputIdentifierModel { }
}

namespace RendaNix.Services.Models
{
    /// <summary>
    /// Lives in RendaNix.Services.Models, not RendaNix.Pages like the other models here;
    /// DateTimeCreated is kept as text.
    /// </summary>
    public class RCNotesModel
    {
        public string GenericID { get; set; }
        public string Note { get; set; }
        public string Author { get; set; }
        public string DateTimeCreated { get; set; }
    }
}
