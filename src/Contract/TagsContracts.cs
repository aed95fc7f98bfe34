/*
 * Declares the request shapes for box tags, macro scripts and their execute plans, plus the
 * records returned for them. Every request names the box by BoxNo. Tags are added and updated in
 * batches of result-shaped items, while scripts and plans are added, updated, read and removed one
 * at a time by Id.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    /// <summary>
    /// The add and update args reuse AddressTagResult and DeviceTagResult as input items, so an
    /// added item also carries an Id or Uid field whose value nothing here requires.
    /// </summary>
    public class AddAddressTagArgs
    {
        public string BoxNo { get; set; }
        public IList<AddressTagResult> AddressTags { get; set; }
    }

    public class AddDeviceTagArgs
    {
        public string BoxNo { get; set; }
        public IList<DeviceTagResult> AddDeviceTagDtos { get; set; }
    }

    /// <summary>
    /// Schedule is a free string, and this type does not fix its format.
    /// </summary>
    public class AddExecutePlanArgs
    {
        public string BoxNo { get; set; }
        public string Name { get; set; }
        public long MacroScriptId { get; set; }
        public string Schedule { get; set; }
    }

    public class AddMacroScriptArgs
    {
        public string BoxNo { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
    }

    /// <summary>
    /// Address tags are keyed by Id and device tags by Uid, and the remove args follow that split
    /// with Ids and Uids.
    /// </summary>
    public class AddressTagResult
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class DeviceTagResult
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class GetSingleAddressTagArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    public class GetSingleExecutePlanArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    public class GetSingleMacroScriptArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    /// <summary>
    /// The read form of a plan: the fields of AddExecutePlanArgs plus Id and without BoxNo.
    /// </summary>
    public class MacroExecutePlan
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long MacroScriptId { get; set; }
        public string Schedule { get; set; }
    }

    public class MacroScript
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
    }

    public class RemoveAddressTagArgs
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveDeviceTagArgs
    {
        public string BoxNo { get; set; }
        public IList<long> Uids { get; set; }
    }

    public class RemoveExecutePlanArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    public class RemoveMacroScriptArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    /// <summary>
    /// Same shape as GetSingleExecutePlanArgs and RemoveExecutePlanArgs, so only the type tells the
    /// calls apart.
    /// </summary>
    public class SyncMacroExecutePlanArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
    }

    public class UpdateAddressTagArgs
    {
        public string BoxNo { get; set; }
        public IList<AddressTagResult> UpdateAddressTags { get; set; }
    }

    public class UpdateDeviceTagArgs
    {
        public string BoxNo { get; set; }
        public IList<DeviceTagResult> UpdateDeviceTagDtos { get; set; }
    }

    public class UpdateExecutePlanArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public long MacroScriptId { get; set; }
        public string Schedule { get; set; }
    }

    public class UpdateMacroScriptArgs
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
    }
}
