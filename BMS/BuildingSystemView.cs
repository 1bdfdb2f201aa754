using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BMS.Abstract;
using BMS.Devices;
using BMS.Interface;

namespace BMS
{
    /// <summary>
    /// A named group of devices, as the toolbox lists them and Devices.xml stores them.
    /// </summary>
    public class BuildingSystemView : IBuildingSystem
    {
        public String Name { get; set; }

        [XmlArrayItem(typeof(GenSet)), XmlArrayItem(typeof(PowerGrid)), XmlArrayItem(typeof(PowerConsumer))]
        public List<Device> Devices { get; set; } = new List<Device>();
    }
}
