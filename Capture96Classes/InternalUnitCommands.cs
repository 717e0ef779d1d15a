/*
 * Commands sent to the attached unit. Values are numbered from 0 in declaration order, so
 * inserting a member shifts every later number. The light cylinder commands come as six numbered
 * variants of eject and load information.
 */
namespace Capture96Classes
{
    public enum InternalUnitCommands
    {
        ConnectionAttempt = 0,
        Calibration,
        PlateTransportInit,
        PlateOut,
        PlateIn,
        RequestPlatePosition,
        RequestFirmWareVersion,
        RequestSerialNumber,
        RequestMeasuringData,
        //- light cylinder
        EjectLightCylinder_1,
        EjectLightCylinder_2,
        EjectLightCylinder_3,
        EjectLightCylinder_4,
        EjectLightCylinder_5,
        EjectLightCylinder_6,
        LoadLightCylinderInformation_1,
        LoadLightCylinderInformation_2,
        LoadLightCylinderInformation_3,
        LoadLightCylinderInformation_4,
        LoadLightCylinderInformation_5,
        LoadLightCylinderInformation_6
    }
}
