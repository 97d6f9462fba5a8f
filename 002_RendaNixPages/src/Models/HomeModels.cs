// Models of the login, home grid, menu and tank detail pages (XML and JSON answers of the backend).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace RendaNix.Pages
{
    /// <summary>
    /// XmlSerializer root for the tank list answer. The document element must be NewDataSet, and
    /// each Tanks child element, with no wrapping element, becomes one item of Tanks.
    /// </summary>
    [XmlRoot("NewDataSet")]
    public class NewDataSet
    {
        /// <summary>
        /// An ObservableCollection, so a view bound to it sees items added or removed later.
        /// </summary>
        [XmlElement("Tanks")]
        public ObservableCollection<Tanks> Tanks { get; set; }
    }

    /// <summary>
    /// Values stay strings, as the XML text holds them. Each child element is matched by a name
    /// equal to the property name, case included.
    /// </summary>
    public class Tanks
    {
        public string TankID { get; set; }
        public string SiteID { get; set; }
        public string TankNumber { get; set; }
        public string Name { get; set; }
        public string ProductName { get; set; }
        public string LastInch { get; set; }
        public string GallonVolume { get; set; }
        public string Units { get; set; }
        public string LastDate { get; set; }
        public string ZoneStatus { get; set; }
        public string LastInchAndGallonVolume { get; set; }
        /// <summary>
        /// The Visible flags are filled only if elements of those names with xsd boolean text
        /// appear; otherwise they stay false.
        /// </summary>
        public bool TankNameVisible { get; set; }
        public bool TankNumberVisible { get; set; }
        public bool ProductNameVisible { get; set; }
        public bool GallonVolumeVisible { get; set; }
        public bool LastDateVisible { get; set; }
    }

    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }

    public class LDHomePageModel
    {
        public string Site { get; set; }
        public string SiteID { get; set; }
        public string TankID { get; set; }
        public string TankIDLast2 { get; set; }
        public string ZoneStatusFiltered { get; set; }
        public string RowColor { get; set; }
        public string LastInch { get; set; }
        public string GallonVolume { get; set; }
        public string Units { get; set; }
        public string GallonUllege { get; set; }
        public string MaxCapacityGallons { get; set; }
        public string Percentage { get; set; }
        public string ProductName { get; set; }
        public string LastDate { get; set; }
        public bool PingEnabled { get; set; }
    }

    public class SiteHealthModel
    {
        public string TransmittalID { get; set; }
        public string TankIDLast2 { get; set; }
        public string BatteryType { get; set; }
        public string BatteryStatus { get; set; }
        public string BatteryVoltage { get; set; }
        public string AuxVoltage { get; set; }
        public string SignalStrength { get; set; }
        public string LastDate { get; set; }
    }

    /// <summary>
    /// Doubles, unlike the string fields of the tank models, so these amounts can be compared and
    /// computed without parsing.
    /// </summary>
    public class TankZoneStatusModel
    {
        public double MaxFillGallons { get; set; }
        public double FullGallons { get; set; }
        public double LowGallons { get; set; }
        public double CriticalGallons { get; set; }
        public double MinCapacityGallons { get; set; }
    }

    /// <summary>
    /// Shares the root name NewDataSet with NewDataSet and TankDetailsDataSet. Which class an
    /// answer becomes depends only on the type the XmlSerializer is built for.
    /// </summary>
    [XmlRoot("NewDataSet")]
    public class TankHistoryRoot
    {
        [XmlElement("TankHistory")]
        public List<TankHistory> TankHistory { get; set; }
    }

    public class TankHistory
    {
        public string TankID { get; set; }
        public string ServerTime { get; set; }
        public string InchLevel { get; set; }
        public string Amount { get; set; }
        /// <summary>
        /// Lower-case name, so it binds only to an element named time, case included.
        /// </summary>
        public string time { get; set; }
    }

    [XmlRoot("NewDataSet")]
    public class TankDetailsDataSet
    {
        /// <summary>
        /// With no attribute, this binds to one child element named SelectedTank.
        /// </summary>
        public SelectedTank SelectedTank { get; set; }
    }

    public class TransmittalID { }
    public class ContactName { }
    public class DMod { }
    public class Empty { }

    public class Schema { }
}

namespace RendaNix.Models
{
    [XmlRoot("NewDataSet")]
    public class CarrierListResponse
    {
        /// <summary>
        /// Each ProviderList element under the root becomes one list item; the item type lives in
        /// RendaNix.Pages.
        /// </summary>
        [XmlElement("ProviderList")]
        public List<RendaNix.Pages.ProviderList> ProviderList { get; set; }
    }
}

namespace RendaNix.CustomRender
{
    public class EventArgsVoiceRecognition : EventArgs { }
}
