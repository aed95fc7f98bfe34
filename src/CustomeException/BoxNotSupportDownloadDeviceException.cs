/*
 * Exception for a box type that cannot download devices. Each constructor stores the refused
 * BoxTypes value in BoxType, so handlers can tell which type was rejected.
 */
using ObbeNia.Impl;
using System;
using System.Runtime.Serialization;
using ObbeNia.Contract;

namespace ObbeNia.CustomeException
{
    /// <summary>
    /// 盒子类型不支持下载设备
    /// </summary>
    public class BoxNotSupportDownloadDeviceException : Exception
    {
        public BoxTypes BoxType { get; set; }

        public BoxNotSupportDownloadDeviceException(BoxTypes boxType)
        {
            BoxType = boxType;
        }

        /// <summary>
        /// BoxType here comes from the extra argument, not from info. The base constructor restores
        /// only the standard Exception fields.
        /// </summary>
        protected BoxNotSupportDownloadDeviceException(SerializationInfo info, StreamingContext context, BoxTypes boxType) : base(info, context)
        {
            BoxType = boxType;
        }

        public BoxNotSupportDownloadDeviceException(string message, BoxTypes boxType) : base(message)
        {
            BoxType = boxType;
        }

        public BoxNotSupportDownloadDeviceException(string message, Exception innerException, BoxTypes boxType) : base(message, innerException)
        {
            BoxType = boxType;
        }
    }
}
