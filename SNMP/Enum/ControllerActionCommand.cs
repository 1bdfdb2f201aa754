/*
 * Names five controller action codes with fixed values 0 through 4.
 */
namespace SNMP.Enum {
public enum ControllerActionCommand
{
    SetExternalValue = 0,
    ResetSwitch = 1,
    SetSwitch = 2,
    RunCommand = 3,
    SetMode = 4,
}
}
