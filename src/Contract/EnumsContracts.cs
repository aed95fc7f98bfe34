/*
 * Shared enums. DataType numbers each value type explicitly and puts Undefined at -1, so an unset
 * field reads as Bit rather than Undefined. GrantType selects between password and
 * client-credential grants.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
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

    public enum GrantType
    {
        Password = 0,
        ClientCredentials = 1
    }
}
