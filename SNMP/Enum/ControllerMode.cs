/*
 * Names five controller modes with fixed numeric values 0 through 4.
 */
namespace SNMP.Enum {
public enum ControllerMode
{
    Off = 0,
    Manual = 1,
    Sem = 2,
    Auto = 3,
    Test = 4
}
}
