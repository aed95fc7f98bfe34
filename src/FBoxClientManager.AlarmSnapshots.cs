/*
 * Fetches current alarm states for a set of boxes and pushes them to an observer as one flattened
 * batch of BoxAlarmEvent records. ReadAlarmsAsync queries each box through
 * GetBoxAlarmMonitoringInfoAsync, which maps that box's alarm monitor definitions, and any failure
 * goes to the observer's OnError rather than being thrown.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using IdentityModel.Client;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using System.Reactive.Subjects;
using System.Net.Http;
using ObbeNia.Contract;
using System.Security.Authentication;
using Microsoft.Extensions.Logging;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        private async Task ReadAlarmsAsync(IEnumerable<string> boxNos, IObserver<IList<BoxAlarmEvent>> observer)
        {
            try
            {
                // Boxes are queried concurrently, and Task.WhenAll waits for all of them; if any
                // query fails, the catch below runs and no partial batch is sent.
                var boxAlarms = await Task.WhenAll(boxNos.Select(x => new BoxArgs(x)).Select(async x => (boxno: x.BoxPrivateNo(), result: await GetBoxAlarmMonitoringInfoAsync(x))));
                // One timestamp, taken after all queries finish, is shared by every event in the
                // batch.
                var now = DateTime.UtcNow;
                observer.OnNext(boxAlarms.SelectMany(x => x.result.Select(y => new BoxAlarmEvent{BoxNo = x.boxno, State = y.AlarmState, AlarmId = y.Uid, AlarmName = y.Name, Timestamp = now} )).ToArray());
            }
            catch (Exception ex)
            {
                observer.OnError(ex);
            }
        }

        private async Task<IEnumerable<BoxAlarmMonitoringInfo>> GetBoxAlarmMonitoringInfoAsync(BoxArgs args)
        {
            var definitions = await GetAlarmMonitorDefintions(args).ConfigureAwait(false);
            // Select is lazy, so this mapping runs only when ReadAlarmsAsync enumerates it at
            // ToArray.
            return definitions.Select(x => new BoxAlarmMonitoringInfo { AlarmState = x.State, Uid = x.AlarmDefinitionId, Name = x.AlarmDefinitionName });
        }
    }
}
