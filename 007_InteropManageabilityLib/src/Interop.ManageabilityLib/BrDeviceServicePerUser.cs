namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    // The tlbimp pieces that the coclasses and their callers name: the coclass interfaces, the event interface
    // of the per-user notifications and the reinit type of RequestReinitMachine.

    [ComImport, Guid("519397AC-BF12-48E3-A90C-1D0B465200C5"), CoClass(typeof(BrDeviceServicePerUserClass))]
    public interface BrDeviceServicePerUser : IBrDeviceServicePerUser, IBrDevicePerUserNotificationEvents_Event
    {
    }

    [ComImport, Guid("FA9D0260-8A68-4963-89B5-D35CC745B384"), CoClass(typeof(BrDeviceServiceClass))]
    public interface BrDeviceService : IBrDeviceServiceProvider
    {
    }

    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComEventInterface(typeof(IBrDevicePerUserNotificationEvents), typeof(IBrDevicePerUserNotificationEvents_EventProvider))]
    public interface IBrDevicePerUserNotificationEvents_Event
    {
        event IBrDevicePerUserNotificationEvents_StateChangedEventHandler StateChanged;
        event IBrDevicePerUserNotificationEvents_DoActionsEventHandler DoActions;
        event IBrDevicePerUserNotificationEvents_ReconnectedEventHandler Reconnected;
        event IBrDevicePerUserNotificationEvents_DisconnectedEventHandler Disconnected;
    }

    public enum MachineReinitType
    {
        Reboot = 1,
    }
}
