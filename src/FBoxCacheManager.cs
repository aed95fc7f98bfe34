/*
 * Keeps in-memory caches of box data under two locks. One lock guards FBoxCache entries keyed by
 * box id. The other guards FBoxEntityCache entries, which can be reached both by box number and by
 * box uid. The writers keep those two indexes pointing at one instance per box, so an update made
 * through one key is seen through the other. Getters hand out the cached objects themselves, so
 * callers that change them do so outside any lock.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using ObbeNia.Contract;
namespace ObbeNia
{
    internal class FBoxCacheManager
    {
        private ILogger<FBoxCacheManager> _logger;
        /// <summary>
        /// Guards only _fBoxDic. The two box indexes use _objLock, so the two groups can be used at
        /// the same time.
        /// </summary>
        private readonly object _boxObjLock = new object();
        private readonly object _objLock = new object();
        private readonly Dictionary<long, FBoxCache> _fBoxDic = new Dictionary<long, FBoxCache>();
        /// <summary>
        /// Every add and remove in this class changes this index and _boxUidToBoxCache together.
        /// </summary>
        private readonly Dictionary<string, FBoxEntityCache> _boxNoToFBoxCache = new Dictionary<string, FBoxEntityCache>();
        private readonly Dictionary<long, FBoxEntityCache> _boxUidToBoxCache = new Dictionary<long, FBoxEntityCache>();

        public FBoxCacheManager(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<FBoxCacheManager>();
        }

        /// <summary>
        /// A plain property with no lock around it, unlike the dictionaries.
        /// </summary>
        public PlcEntity PlcEntityCache { get; set; }

        /// <summary>
        /// A known id keeps its existing instance, and only BoxId and BoxNo are copied onto it;
        /// other data on the passed object is dropped. An unknown id stores the passed object
        /// itself.
        /// </summary>
        public void AddOrUpdateFBoxEntity(FBoxCache box)
        {
            lock (_boxObjLock)
            {
                if (_fBoxDic.ContainsKey(box.BoxId))
                {
                    FBoxCache entry = _fBoxDic[box.BoxId];
                    entry.BoxId = box.BoxId;
                    entry.BoxNo = box.BoxNo;
                }
                else
                {
                    _fBoxDic.Add(box.BoxId, box);
                }
            }
        }

        public FBoxCache GetBoxCache(long boxId)
        {
            lock (_boxObjLock)
            {
                if (_fBoxDic.ContainsKey(boxId))
                    return _fBoxDic[boxId];
                // Returns null for an unknown id.
                return null;
            }
        }

        /// <summary>
        /// Runs in two passes, first by box number and then by uid, and both indexes end on the
        /// same instance. Example: "A" is cached with uid 1, and a call brings "B" with uid 1. The
        /// first pass adds the new object under "B". The second pass finds uid 1 on the old entry
        /// for "A", drops "A", files the old entry under "B" in place of the new object, and copies
        /// the fields onto it. The passed object is then discarded.
        /// </summary>
        public void AddOrUpdateFBox(FBoxEntityCache entityCache)
        {
            lock (_objLock)
            {

                // If the box number already exists under a different uid, the old uid key is
                // dropped, so the box is found under its new uid only.
                if (_boxNoToFBoxCache.ContainsKey(entityCache.BoxNo))
                {
                    FBoxEntityCache entry = _boxNoToFBoxCache[entityCache.BoxNo];
                    if (entry.BoxUid != entityCache.BoxUid)
                    {
                        _boxUidToBoxCache.Remove(entry.BoxUid);
                    }
                    entry.BoxGroupId = entityCache.BoxGroupId;
                    entry.CurrentSessionId = entityCache.CurrentSessionId;
                    entry.ApiUrl = entityCache.ApiUrl;
                    entry.BoxUid = entityCache.BoxUid;
                    entry.BoxRegId = entityCache.BoxRegId;
                    entry.Desc = entityCache.Desc;
                    entry.SignalRUrl = entityCache.SignalRUrl;
                    entry.State = entityCache.State;
                }
                else
                {
                    _boxNoToFBoxCache.Add(entityCache.BoxNo, entityCache);
                }


                // Both dictionaries hold the same instance, so this branch then writes the entry
                // onto itself. A uid that comes with a new box number moves its entry to that
                // number.
                if (_boxUidToBoxCache.ContainsKey(entityCache.BoxUid))
                {
                    FBoxEntityCache entry = _boxUidToBoxCache[entityCache.BoxUid];
                    if (entry.BoxNo != entityCache.BoxNo)
                    {
                        _boxNoToFBoxCache.Remove(entry.BoxNo);
                        _boxNoToFBoxCache[entityCache.BoxNo] = entry;
                        entry.BoxNo = entityCache.BoxNo;
                    }
                    entry.BoxGroupId = entityCache.BoxGroupId;
                    entry.CurrentSessionId = entityCache.CurrentSessionId;
                    entry.ApiUrl = entityCache.ApiUrl;
                    entry.BoxUid = entityCache.BoxUid;
                    entry.BoxRegId = entityCache.BoxRegId;
                    entry.Desc = entityCache.Desc;
                    entry.SignalRUrl = entityCache.SignalRUrl;
                    entry.State = entityCache.State;
                }
                else
                {
                    // Reads back from the number index instead of using entityCache, because after
                    // the first pass that index may hold an older instance that already carries
                    // the new data.
                    _boxUidToBoxCache.Add(entityCache.BoxUid, _boxNoToFBoxCache[entityCache.BoxNo]);
                }
            }
        }


        /// <summary>
        /// Sets the session id through both indexes, which hold the same object for a box.
        /// </summary>
        public void UpdateSessionIdByBoxUid(long boxUid, int currentSessId)
        {
            lock (_objLock)
            {
                // An unknown uid is ignored.
                if (_boxUidToBoxCache.ContainsKey(boxUid))
                {
                    FBoxEntityCache entry = _boxUidToBoxCache[boxUid];
                    if (entry != null)
                    {
                        entry.CurrentSessionId = currentSessId;
                        if (_boxNoToFBoxCache.ContainsKey(entry.BoxNo))
                        {
                            _boxNoToFBoxCache[entry.BoxNo].CurrentSessionId = currentSessId;
                        }
                    }
                }

            }
        }

        public void RemoveFBoxEntity(string boxNo)
        {
            lock (_objLock)
            {
                if (_boxNoToFBoxCache.ContainsKey(boxNo))
                {
                    // The uid is read from the entry before the entry is removed, so both indexes
                    // lose the box. An unknown number does nothing.
                    long boxUid = _boxNoToFBoxCache[boxNo].BoxUid;
                    _boxUidToBoxCache.Remove(boxUid);
                    _boxNoToFBoxCache.Remove(boxNo);
                }
            }
        }

        public void RemoveFBoxEntityByGroupId(long groupId)
        {
            lock (_objLock)
            {
                // Keys are gathered first because removing from a Dictionary while enumerating it
                // throws InvalidOperationException.
                List<string> keysToRemove = new List<string>();
                foreach (KeyValuePair<string, FBoxEntityCache> pair in _boxNoToFBoxCache)
                {
                    if (pair.Value.BoxGroupId == groupId)
                    {
                        keysToRemove.Add(pair.Key);
                    }
                }
                foreach (string key in keysToRemove)
                {
                    // The uid is read through the number key before that key is removed.
                    _boxUidToBoxCache.Remove(_boxNoToFBoxCache[key].BoxUid);
                    _boxNoToFBoxCache.Remove(key);
                }
            }
        }

        public void RemoveFBoxEntityByUid(long boxUid)
        {
            lock (_objLock)
            {
                if (_boxUidToBoxCache.ContainsKey(boxUid))
                {
                    FBoxEntityCache entity = _boxUidToBoxCache[boxUid];
                    _boxUidToBoxCache.Remove(boxUid);
                    // The entry's current BoxNo picks which number key to drop.
                    _boxNoToFBoxCache.Remove(entity.BoxNo);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown number. A found entry is the shared live instance, not a
        /// copy.
        /// </summary>
        public FBoxEntityCache GetFBoxEntity(string boxNo)
        {
            lock (_objLock)
            {
                if (_boxNoToFBoxCache.ContainsKey(boxNo))
                {
                    return _boxNoToFBoxCache[boxNo];
                }
            }
            return null;
        }

        public FBoxEntityCache GetFBoxEntityByBoxUid(long boxUid)
        {
            lock (_objLock)
            {
                if (_boxUidToBoxCache.ContainsKey(boxUid))
                {
                    return _boxUidToBoxCache[boxUid];
                }
            }
            return null;
        }

        public List<FBoxEntityCache> GetFBoxEntityList()
        {
            lock (_objLock)
            {
                // Builds a new list under the lock, so later cache changes don't alter which
                // entries it holds, but its items are still the shared live entries.
                return _boxNoToFBoxCache.Select(pair => pair.Value).ToList();
            }
        }

        public void UpdateState(IList<BoxConnectionStateItem> list)
        {
            lock (_objLock)
            {
                foreach (BoxConnectionStateItem item in list)
                {
                    // Items without a box number are skipped even when their uid is cached. For a
                    // consistent box, both writes land on the same object. If the number and the
                    // uid name different boxes, both boxes get the new state.
                    if (!string.IsNullOrEmpty(item.BoxNo))
                    {
                        if (_boxNoToFBoxCache.ContainsKey(item.BoxNo))
                        {
                            _boxNoToFBoxCache[item.BoxNo].State = item.NewState;
                        }

                        if (_boxUidToBoxCache.ContainsKey(item.BoxUid))
                        {
                            _boxUidToBoxCache[item.BoxUid].State = item.NewState;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// BoxNo and BoxUid are the dictionary keys. Setting them directly on an instance taken from
    /// the manager leaves it filed under the old keys, while AddOrUpdateFBox moves the keys along
    /// with the values.
    /// </summary>
    internal class FBoxEntityCache
    {
        public long BoxGroupId { get; set; }
        public long BoxRegId { get; set; }

        public long BoxUid { get; set; }
        public string Desc { get; set; }
        public string ApiUrl { get; set; }
        public string BoxNo { get; set; }
        public string SignalRUrl { get; set; }
        public int CurrentSessionId { get; set; }
        public BoxConnectionState State { get; set; }
    }
}
