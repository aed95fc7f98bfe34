using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public enum AddressRadixType
    {
    }

    public enum AlarmState
    {
        Trigger = 0,
        Recover = 1,
        AlarmConfirmed = 2
    }

    public enum BoxAlarmActiveState
    {
        Active = 0,
        ReturnToNormal = 1
    }

    public enum BoxConnectionState
    {
        Online = 1
    }

    public enum BoxSettingType
    {
    }

    public enum BoxTypes
    {
        RK9738 = 0
    }

    public enum DMonStatus
    {
    }

    public enum DataType
    {
        Undefined = -1,
        Bit = 0,
        Short = 1,
        UShort = 2,
        BCD = 3,
        Int = 4,
        UInt = 5,
        Float = 6,
        Byte = 7,
        ABCD = 8,
        DCBA = 9,
        CDAB = 10,
        BADC = 11
    }

    public enum DataWidth
    {
        byte_ignored = 1
    }

    public enum GrantType
    {
        Password = 0,
        ClientCredentials = 1
    }

    public enum NetworkTypes
    {
    }

    public enum ParityType
    {
    }

    public enum PlcType
    {
        无PLC = 0
    }

    public enum PrivilegeType
    {
    }

    public enum RetryType
    {
    }

    public enum WorkModel
    {
    }
}
