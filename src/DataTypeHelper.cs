/*
 * Maps a DataType value to its width in bytes, with 0 standing for no known width.
 */
using System;
using ObbeNia.Contract;

namespace ObbeNia
{
    class DataTypeHelper
    {
        /// <summary>
        /// 取数据类型的宽度(字节数)
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetDataTypeWidth(DataType type)
        {
            int width = 0;
            switch (type)
            {
                case DataType.Undefined:
                    width = 0;
                    break;
                case DataType.Short:
                case DataType.UShort:
                case DataType.BCD:
                // Bit and Byte share the two-byte width of the other types in this group rather
                // than taking one byte.
                case DataType.Bit:
                case DataType.Byte:
                    width = 2;
                    break;
                case DataType.Int:
                case DataType.UInt:
                case DataType.Float:
                case DataType.ABCD:
                case DataType.DCBA:
                case DataType.CDAB:
                case DataType.BADC:
                    width = 4;
                    break;
                // Any value without its own case keeps the initial width of 0, just as Undefined
                // does.
                default:
                    break;
            }
            return width;
        }

    }
}
