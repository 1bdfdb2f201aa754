/*
 * Contract for a named building system that exposes a replaceable list of devices.
 */
using System;
using System.Collections.Generic;
using BMS.Enum;
using BMS.Systems;
using BMS.Abstract;

namespace BMS.Interface
{
    public interface IBuildingSystem
    {
        String Name { get; set; }
        List<Device> Devices { get; set; }
    }
}
