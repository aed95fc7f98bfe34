/*
 * Manages PLC and VNC devices on a box through HTTP calls to box servers: it uploads PLC
 * configurations, lists PLC and VNC devices, opens a VNC session and sends a follow-up request
 * after a download. Each method looks up the box entity (from _fBoxCacheManager where used, else
 * GetBoxEntity), picks a server accessor from the entity's ApiUrl and sends the request with the
 * entity's CurrentSessionId. It then turns error status codes into exceptions before it reads any
 * body. OpenVNC needs two calls in order: a token from the main server, then the open request to
 * the box's own server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.CustomeException;
using ObbeNia.NetHttp;
using Newtonsoft.Json;

namespace ObbeNia
{
    public partial class FBoxClientManager
    {
        /// <inheritdoc/>
        public async Task DownLoadPlcsV2(AddOrUpdatePlcDeviceArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // Unlike the other methods, this one always calls GetBoxEntity and skips the cache
            // lookup.
            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServerTyped(_boxProcessHelper.DownLoadPlcsV2, args, cache.CurrentSessionId).
                        ConfigureAwait(false);

            // On BadRequest the error code is read from the response message and parsed into
            // ErrorCode. Only BoxUnSupportDownloadPlcConfig gets its own exception type; every
            // other code becomes a BoxException carrying the code's description.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                if (errorCode == ErrorCode.BoxUnSupportDownloadPlcConfig)
                {
                    throw new BoxNotSupportDownloadDeviceException(BoxTypes.RK9738);
                }

                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            // 429 is checked after BadRequest, and EnsureSuccessStatusCode then throws
            // HttpRequestException for any other non-success status.
            if ((HttpStatusCode)429 == response.StatusCode)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task<IList<PlcDeviceDtoV2>> GetPlcDeviceV2(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args.BoxNo));
            // The cached entity is used when present. GetBoxEntity is awaited only on a cache
            // miss, and a null from both gives a "Box not found" BoxException.
            var cache = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (cache == null)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }
            var response = await GetBoxServerAccessor(cache.ApiUrl)
                .CallServerTyped(_boxProcessHelper.GetPlcDeviceByBox, args, cache.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if ((HttpStatusCode)429 == response.StatusCode)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            // The body is deserialized only after every error status above has thrown, so a
            // returned list always comes from a success response.
            return await response.Content.ReadAsAsync<IList<PlcDeviceDtoV2>>().ConfigureAwait(false);
        }

        public async Task<IList<VNCDeviceDto>> GetVNCDevice(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args.BoxNo));
            var cache = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (cache == null)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Same status handling as GetPlcDeviceV2. Only the server operation and the result
            // type differ.
            var response = await accessor
                .CallServerTyped(_boxProcessHelper.GetVNCDeviceByBox, args, cache.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if ((HttpStatusCode)429 == response.StatusCode)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<IList<VNCDeviceDto>>().ConfigureAwait(false);
        }

        public async Task<OpenVncDto> OpenVNC(BoxArgs args, VNCDeviceDto vnc)
        {
            if (args == null) throw new ArgumentNullException(nameof(args.BoxNo));

            var boxEntity = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (boxEntity == null)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            // The VNC token comes from the main server accessor, not the box accessor resolved
            // just above. That accessor is used only for the later open call, which needs this
            // token.
            var response = await _mainBoxServerAccessor
                .CallServerTyped(_boxProcessHelper.GetOpenVNCToken, args, boxEntity.CurrentSessionId).ConfigureAwait(false);
            // Here BadRequest gives a fixed message and no ErrorCode parsing, and there is no 429
            // branch for this first call.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new BoxException(args.BoxNo, "VNC服务器获取失败");
            }
            response.EnsureSuccessStatusCode();

            var token = await response.Content.ReadAsAsync<VNCTokenDto>().ConfigureAwait(false);
            OpenVncArgs vncArgs;
            // A VNC device without an IP is opened by its PlcId. Otherwise its own Ip and Port are
            // sent. Both forms carry the token's IP, Port and Token.
            if (string.IsNullOrEmpty(vnc.Ip))
            {
                vncArgs = new OpenVncArgs(vnc.PlcId, token.IP, token.Port, token.Token);
            }
            else
            {
                vncArgs = new OpenVncArgs(vnc.Ip, vnc.Port, token.IP, token.Port, token.Token);
            }

            response = await accessor.CallServerTyped(_boxProcessHelper.OpenVNC, (args, vncArgs), boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if ((HttpStatusCode)429 == response.StatusCode)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            //只是接口返回成功，需要判断实际是否成功
            var res = await response.Content.ReadAsAsync<OpenVncAckDto>().ConfigureAwait(false);
            // An HTTP success can still carry a failed Result. Any nonzero Result, or a missing
            // body, returns null rather than throwing, so callers must check for null.
            if (res == null || res.Result != 0)
            {
                return null;
            }

            // All returned URLs are built from the host of _mainBoxUrl, not from the box's ApiUrl.
            // Only vncUrl keeps that URL's scheme.
            var hostUrl = new Uri(_mainBoxUrl);
            // Display name is BoxNo plus the first non-null of Alias, PlcName or PlcId. For
            // example, box "B1" with no alias and PlcName "Line" gives "B1-Line".
            var vncTokenInfo = new { name = args.BoxNo + "-" + (vnc.Alias ?? vnc.PlcName ?? vnc.PlcId.ToString()), token = token.Token, auto_connect = true, password = vnc.Password };
            // The JSON object is UTF-8 encoded and then Base64 encoded, so it travels as one query
            // parameter p on the viewer page.
            var vncTokenStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(vncTokenInfo)));
            var vncUrl = $"{hostUrl.Scheme}://{hostUrl.Host}/vnc/vnc.html?p={vncTokenStr}";
            // The websocket path shares the raw token. Both ws and wss forms are returned and the
            // caller picks one.
            var vncWsUrl = $"{hostUrl.Host}/websockify?token={token.Token}";
            var vncWs = $"ws://{vncWsUrl}";
            var vncWss = $"wss://{vncWsUrl}";
            return new OpenVncDto(vncUrl, vncWs, vncWss);
        }

        /// <inheritdoc/>
        public async Task DownLoadPlcs(DownLoadPlcArgs args)
        {
            // A null argument returns quietly here, where the other methods throw.
            if (args == null) return;

            var configs = new List<object>();
            // Serial PLCs are keyed by port number. item.Key becomes both the config's port
            // argument and portNo.
            if (args.ComPortPlcs != null && args.ComPortPlcs.Count > 0)
            {
                foreach (var item in args.ComPortPlcs)
                {
                    var comPortPlc = item.Value;
                    var int32Order = $"{(int)comPortPlc.Int32Order}";
                    // The two order values are joined as decimal digit strings and then read as
                    // hex. For example, Int32Order 1 and Int16Order 0 give "10", which parses to
                    // 16.
                    var int16Order = int32Order + $"{(int)comPortPlc.Int16Order}";
                    // The leading "0" makes a two-digit hex string. FloatOrder 2 gives "02", which
                    // parses to 2.
                    var floatOrder = $"0{(int)comPortPlc.FloatOrder}";

                    var content = new
                    {
                        config = Convert.ToBase64String(PlcDownLoadHelper.BuildDownLoad(comPortPlc.RetryType, comPortPlc.IsBroadStationNo, 0, item.Key,
                        (int)comPortPlc.WorkingModel, Convert.ToInt32(int16Order, 16), Convert.ToInt32(floatOrder, 16),
                        comPortPlc.DataBits, (int)comPortPlc.Parity, comPortPlc.BaudRate, comPortPlc.StopBits,
                        comPortPlc.PlcType == PlcType.无PLC ? 0 : 1, comPortPlc.Id, comPortPlc.PlcResponseTimeout,
                        comPortPlc.ProtocolTimeout1, comPortPlc.ProtocolTimeout2, comPortPlc.DefaultStationNo,
                        comPortPlc.MaxPacketsWordReg, comPortPlc.MaxPacketsBitReg,
                        comPortPlc.AssembleIntervalWordReg, comPortPlc.AssembleIntervalBitReg,
                        comPortPlc.ProtocolInterval, comPortPlc.AlarmInfDispTms,
                        comPortPlc.RetryCount, comPortPlc.BroadcastNo, 0)),
                        portNo = item.Key,
                        plcId = comPortPlc.Id
                    };

                    configs.Add(content);
                }
            }

            if (args.EthernetPlcs != null && args.EthernetPlcs.Count > 0)
            {
                for (var i = 0; i < args.EthernetPlcs.Count; i++)
                {
                    var netPlc = args.EthernetPlcs[i];
                    var int32Order = $"{(int)netPlc.Int32Order}";
                    var int16Order = int32Order + $"{(int)netPlc.Int16Order}";
                    var floatOrder = $"0{(int)netPlc.FloatOrder}";
                    // Ethernet PLCs get port numbers from 4096 upward by list position. The first
                    // is 4096 and the second 4097, so reordering the list changes their ports.
                    int netPortNo = 4096 + i;
                    // The TCP port is split low byte first. Port 502 (0x01F6) gives 0xF6, then
                    // 0x01.
                    var portBytes = new byte[] { (byte)(netPlc.Port & 0xFF), (byte)((netPlc.Port >> 8) & 0xFF) };
                    // IP must be a dotted string with at least four parts, each 0–255. Otherwise
                    // the indexing or Convert.ToByte throws before anything is sent.
                    var ip = netPlc.IP.Split('.');
                    var ipBytes = new byte[] { Convert.ToByte(ip[0]), Convert.ToByte(ip[1]), Convert.ToByte(ip[2]), Convert.ToByte(ip[3]) };
                    int ipInt = BitConverter.ToInt32(ipBytes, 0);

                    var content = new
                    {
                        config = Convert.ToBase64String(PlcDownLoadHelper.BuildDownLoad(netPlc.RetryType, netPlc.IsBroadStationNo, 0, netPortNo, 0x55,  Convert.ToInt32(int16Order, 16),
                        Convert.ToInt32(floatOrder, 16),
                        portBytes[0], portBytes[1], ipInt, 0, netPlc.PlcType == PlcType.无PLC ? 0 : 1, netPlc.Id, netPlc.PlcResponseTimeout,
                        netPlc.ProtocolTimeout1, netPlc.ProtocolTimeout2, netPlc.DefaultStationNo,
                        netPlc.MaxPacketsWordReg, netPlc.MaxPacketsBitReg,
                        netPlc.AssembleIntervalWordReg, netPlc.AssembleIntervalBitReg,
                        netPlc.ProtocolInterval, netPlc.AlarmInfDispTms,
                        netPlc.RetryCount, netPlc.BroadcastNo, 2)),
                        portNo = netPortNo,
                        plcId = netPlc.Id
                    };

                    configs.Add(content);
                }
            }

            // The box is resolved only after all configs are built, so an invalid IP throws before
            // any lookup or request.
            var cache = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (cache == null)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // The whole batch goes to the box identified by BoxUid, with serial and Ethernet
            // entries in one devices array, serial entries first.
            var downLoad = new{ uid = cache.BoxUid, devices = configs };
            // This uses the untyped CallServer with an anonymous payload, unlike the typed calls
            // above.
            var response = await accessor.CallServer(_boxProcessHelper.BoxPlcConfig, downLoad, cache.CurrentSessionId).ConfigureAwait(false);
            // 425 and 424 each get a BoxException before the generic success check. The 424
            // message is built without the box number.
            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }

            if (response.StatusCode == (HttpStatusCode)424)
            {
                throw new BoxException("盒子连接不存在");
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task DownLoadPlcsRestart(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var cache = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            // The cache result is used without a null check, unlike the other cached lookups.
            BoxServerAccessor accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var payload = new { uid = cache.BoxUid };
            // Only the box UID is sent, through the UpdateBoxVersion operation. Only 424 is
            // mapped, and every other failure falls to EnsureSuccessStatusCode.
            var response = await accessor.CallServer(_boxProcessHelper.UpdateBoxVersion, payload, cache.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == (HttpStatusCode)424)
            {
                throw new BoxException("盒子连接不存在");
            }

            response.EnsureSuccessStatusCode();
        }
    }
}
