/*
 * Packs PLC download settings into a fixed 48-byte binary record. BuildDownLoad writes the fields
 * into a memory stream in a set order that differs from the parameter order, then returns the
 * stream's bytes. The helpers below write one, two or four bytes per field.
 */
using System.IO;
using System;
using ObbeNia.Contract;

namespace ObbeNia
{
    public class PlcDownLoadHelper
    {
        /// <summary>
        /// 生成下载配置
        /// </summary>
        public static byte[] BuildDownLoad(RetryType retryType, bool isenborad, int hardware, int portNo, int workModel, int resvered1, int resvered2, int databits, int checkbits, int baudrate, int stopbits, int masterSlaveMode, int plcDrvNo, int plcResponseTime, int protocoltimeout1, int protocoltimeout2, int slaveNo, int maxblockwords, int maxblockbits, int maxspacewords, int maxspacebits, int cominterval, int alarmInfDisptms, int retryCount, int broadno, int plcType)
        {
            using (var os = new MemoryStream())
            {
                AppendByte(os, 48);
                AppendByte(os, 0);

                // A binary string is built from the board flag followed by the retry type's
                // number, then parsed in base 2. For example, a true flag and retry type 1 give
                // "11", which is 3. A retry type whose number has any digit other than 0 or 1
                // makes Convert.ToInt32 throw FormatException.
                var retryFlags = Convert.ToInt32((isenborad ? 1 : 0) + ((int)retryType).ToString(), 2);
                AppendUShort(os, retryFlags);

                // plcType is written here, early in the record, although it is the last parameter.
                AppendByte(os, plcType);

                // Convert.ToByte throws OverflowException for values outside 0 to 255, whereas the
                // int AppendByte keeps only the low byte.
                AppendByte(os, Convert.ToByte(hardware));

                AppendUShort(os, 0);
                AppendUShort(os, portNo);
                AppendUShort(os, workModel);
                
                AppendByte(os, resvered1);
                AppendByte(os, resvered2);
                AppendByte(os, databits);
                AppendByte(os, checkbits);
                AppendUInt(os, baudrate);
                AppendByte(os, stopbits);
                AppendByte(os, masterSlaveMode);
                
                AppendUShort(os, plcDrvNo);
                AppendUInt(os, plcResponseTime);
                AppendUInt(os, protocoltimeout1);
                AppendUInt(os, protocoltimeout2);
                
                AppendUShort(os, slaveNo);
                AppendUShort(os, maxblockwords);
                AppendUShort(os, maxblockbits);
                AppendByte(os, maxspacewords);
                AppendByte(os, maxspacebits);
                AppendByte(os, cominterval);
                AppendByte(os, alarmInfDisptms);
                AppendByte(os, retryCount);
                AppendByte(os, broadno);

                os.Seek(0, SeekOrigin.Begin);
                return os.ToArray();
            }
        }

        private static void AppendUInt(MemoryStream stream, int value)
        {
            // BitConverter uses the machine's byte order, which is little-endian on common
            // platforms. Because of the uint cast, a negative value is written as its
            // two's-complement bits.
            stream.Write(BitConverter.GetBytes((uint)value), 0, 4);
        }

        private static void AppendUShort(MemoryStream stream, int value)
        {
            // Casting to ushort keeps only the low 16 bits, so 65537 is written as 1.
            stream.Write(BitConverter.GetBytes((ushort)value), 0, 2);
        }

        private static void AppendByte(MemoryStream stream, byte value)
        {
            stream.WriteByte(value);
        }

        private static void AppendByte(MemoryStream stream, int value)
        {
            // The cast keeps only the low 8 bits, so 300 is written as 44.
            stream.WriteByte((byte)value);
        }
    }
}
