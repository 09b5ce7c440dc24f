using System.Xml.Serialization;

namespace FuelLibrary
{
    /// <summary>
    /// HP's price list: &lt;markers&gt;&lt;marker townname=".." towncode=".." lat=".." lng=".." ms=".." hsd=".."/&gt;...&lt;/markers&gt;.
    /// ms is petrol, hsd diesel.
    /// </summary>
    public class markers
    {
        [XmlElement("marker")]
        public markersMarker[] marker { get; set; }
    }

    public class markersMarker
    {
        [XmlAttribute]
        public string townname { get; set; }

        [XmlAttribute]
        public int towncode { get; set; }

        [XmlAttribute]
        public decimal lat { get; set; }

        [XmlAttribute]
        public decimal lng { get; set; }

        [XmlAttribute]
        public decimal ms { get; set; }

        [XmlAttribute]
        public decimal hsd { get; set; }
    }
}
