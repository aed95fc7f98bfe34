/*
 * Declares the exception types thrown for boxes, box groups, alarms, monitor points, devices,
 * registers, history items, PLCs, tokens and logins, plus a table of message texts. Each type
 * passes its message and any inner exception to Exception, and adds context such as a box number,
 * a uid or a name, set by the constructor that takes it. Values a constructor doesn't take keep
 * their defaults, null for strings and 0 for numbers, so a uid of 0 can't be told from one never
 * given. A few types leave their context publicly settable, and some take the message before the
 * context.
 */
using System;
namespace ObbeNia
{
    /// <summary>
    /// Carries a box number and an alarm definition uid, each optional. Overloads are told apart by
    /// parameter types: one string is the message, two strings are box number then message, and a
    /// long with a string is uid then message.
    /// </summary>
    public class AlarmDefinitionException : Exception
    {
        public AlarmDefinitionException()
        {
        }

        public AlarmDefinitionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Leaves AlarmDefinitionUid at 0.
        /// </summary>
        public AlarmDefinitionException(string boxNo, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Leaves BoxNo null.
        /// </summary>
        public AlarmDefinitionException(long uid, string message)
            : base(message)
        {
            this.AlarmDefinitionUid = uid;
        }
        /// <summary>
        /// The only overload that records both the box number and the uid.
        /// </summary>
        public AlarmDefinitionException(string boxNo, long uid, string message)
            : base(message)
        {
            this.AlarmDefinitionUid = uid;
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Keeps the cause but records neither the box number nor the uid.
        /// </summary>
        public AlarmDefinitionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Private setters fix these values once the constructor has run.
        /// </summary>
        public string BoxNo { get; private set; }

        public long AlarmDefinitionUid { get; private set; }
    }

    /// <summary>
    /// Carries a box number together with either a group name or a group uid; no overload sets
    /// both.
    /// </summary>
    public class AlarmGroupException : Exception
    {
        public AlarmGroupException()
        {
        }

        public AlarmGroupException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// The second argument's type picks the overload: a string records the group name, and a
        /// long records the uid.
        /// </summary>
        public AlarmGroupException(string boxNo, string name, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.AlarmGroupName = name;
        }
        public AlarmGroupException(string boxNo, long uid, string message)
            : base(message)
        {
            this.BoxNo = boxNo;

            this.AlarmGroupUid = uid;
        }

        /// <summary>
        /// Keeps the cause but records no box number, name or uid.
        /// </summary>
        public AlarmGroupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public string BoxNo { get; private set; }

        public long AlarmGroupUid { get; private set; }

        public string AlarmGroupName { get; private set; }
    }

    /// <summary>
    /// Carries a box number plus a target uid, a target name, or both.
    /// </summary>
    public class AlarmTargetException : Exception
    {


        public AlarmTargetException()
        {
        }
        /// <summary>
        /// Leaves TargetName null.
        /// </summary>
        public AlarmTargetException(string boxNo, long uid, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.TargetUid = uid;
        }
        /// <summary>
        /// Leaves TargetUid at 0.
        /// </summary>
        public AlarmTargetException(string boxNo, string name, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.TargetName = name;
        }
        /// <summary>
        /// The only overload that records the uid and the name together.
        /// </summary>
        public AlarmTargetException(string boxNo, long uid, string name, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.TargetUid = uid;
            this.TargetName = name;
        }

        /// <summary>
        /// Message only. BoxNo and TargetName stay null and TargetUid stays 0.
        /// </summary>
        public AlarmTargetException(string message)
            : base(message)
        {
        }

        public AlarmTargetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public string BoxNo { get; private set; }

        public long TargetUid { get; private set; }

        public string TargetName { get; private set; }
    }

    /// <summary>
    /// FBox Exception
    /// </summary>
    public class BoxException : Exception
    {
        /// <summary>
        /// Box Exception entity
        /// </summary>
        /// <param name="message"></param>
        public BoxException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Box Entity
        /// </summary>
        /// <param name="boxNo"></param>
        /// <param name="boxName"></param>
        /// <param name="message"></param>
        public BoxException(string boxNo, string boxName, string message)
            : base(message)
        {
            // Only this overload records a box name; every other one leaves BoxName null.
            this.BoxName = boxName;
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Box Exception entity
        /// </summary>
        /// <param name="boxNo"></param>
        /// <param name="message"></param>
        public BoxException(string boxNo, string message)
            : base(message)
        {
            // Two strings mean box number then message, while a string followed by an Exception
            // means message then cause.
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Box Exception entity
        /// </summary>
        /// <param name="boxNo"></param>
        /// <param name="message"></param>
        public BoxException(string boxNo, string message, Exception innerException)
            : base(message, innerException)
        {
            // Keeps both the box number and the cause.
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Box Exception entity
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public BoxException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Box number
        /// </summary>
        public string BoxNo { get; private set; }
        /// <summary>
        /// Box Name
        /// </summary>
        public string BoxName { get; private set; }
    }

    /// <summary>
    /// Box group Exception
    /// </summary>
    public class BoxGroupException : Exception
    {
        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="message"></param>
        public BoxGroupException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public BoxGroupException(string message, Exception ex) : base(message, ex)
        {

        }
        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="message"></param>
        public BoxGroupException(long groupId, string message)
            : base(message)
        {
            // The group id and group name are recorded separately. Overloads given only a name
            // leave GroupId at 0, and those given only an id leave BoxGroupName null.
            this.GroupId = groupId;
        }
        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="message"></param>
        public BoxGroupException(string groupName, string message)
            : base(message)
        {
            // With two strings the first is the group name. A single string is only the message.
            this.BoxGroupName = groupName;
        }
        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        /// <param name="message"></param>
        public BoxGroupException(long groupId, string groupName, string message)
            : base(message)
        {
            // Records both identifiers of the group.
            this.GroupId = groupId;
            this.BoxGroupName = groupName;
        }

        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public BoxGroupException(long groupId, string groupName, string message,Exception ex)
            : base(message, ex)
        {
            // Same as the id-and-name overload, with a cause kept as the inner exception.
            this.GroupId = groupId;
            this.BoxGroupName = groupName;
        }
        /// <summary>
        /// Box group Exception entity
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public BoxGroupException(string groupName, string message,Exception ex) : base(message, ex)
        {
            // Name-only overload with a cause; GroupId stays 0.
            this.BoxGroupName = groupName;
        }
        public BoxGroupException(long groupId, string message, Exception ex) : base(message, ex)
        {
            // GroupId has a protected setter, so a derived type may change it after construction;
            // BoxGroupName can't be changed that way.
            this.GroupId = groupId;
        }
        /// <summary>
        /// Group Id
        /// </summary>
        public long GroupId { get; protected set; }
        /// <summary>
        /// Group Name
        /// </summary>
        public string BoxGroupName { get; private set; }
    }

    /// <summary>
    /// Carries a box number and a monitor uid. Each overload sets both of them or neither.
    /// </summary>
    public class BoxMonitorGroupException : Exception
    {
        public BoxMonitorGroupException()
        {
        }

        public BoxMonitorGroupException(string message)
            : base(message)
        {
        }
        public BoxMonitorGroupException(string boxNo, long monitorUid, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            // A long second argument is the monitor uid, not a group id.
            this.MonitorUid = monitorUid;
        }

        public BoxMonitorGroupException(string message, Exception innerException)
           : base(message, innerException)
        {
        }
        public BoxMonitorGroupException(string boxNo, long monitorUid, string message,Exception ex) : base(message, ex)
        {
            // Same as the three-argument overload, with the cause kept as the inner exception.
            BoxNo = boxNo;
            this.MonitorUid = monitorUid;
        }
        /// <summary>
        /// Box number
        /// </summary>
        public string BoxNo { get; private set; }

        public long MonitorUid { get; private set; }
    }

    /// <summary>
    /// Carries a box number plus either a monitor uid or a monitor name. No overload sets both the
    /// uid and the name.
    /// </summary>
    public class BoxMonitorPointException : Exception
    {
        public BoxMonitorPointException(string boxNo, long monitorUid, string message, Exception ex)
            : base(message, ex)
        {
            this.BoxNo = boxNo;
            this.MonitorUid = monitorUid;
        }
        public BoxMonitorPointException(string boxNo, long monitorUid, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.MonitorUid = monitorUid;
        }
        /// <summary>
        /// Records the box number and the cause only, leaving MonitorUid at 0 and MonitorName null.
        /// </summary>
        public BoxMonitorPointException(string boxNo, string message, Exception ex)
         : base(message, ex)
        {
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Box monitor exception entity
        /// </summary>
        /// <param name="boxNo"></param>
        /// <param name="monitorName"></param>
        /// <param name="message"></param>
        public BoxMonitorPointException(string boxNo, string monitorName, string message)
            : base(message)
        {
            // A string second argument records the monitor name, while a long second argument, as
            // in the overloads above, records the uid.
            this.MonitorName = monitorName;
            this.BoxNo = boxNo;
        }

        public BoxMonitorPointException()
        {
        }

        public BoxMonitorPointException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// A single string is the message, with no box or monitor context.
        /// </summary>
        public BoxMonitorPointException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Box number
        /// </summary>
        public string BoxNo { get; private set; }
        /// <summary>
        /// DeviceMonitorPoint name
        /// </summary>
        public string MonitorName { get; private set; }

        public long MonitorUid { get; private set; }
    }

    /// <summary>
    /// Holds no context of its own, only a message and an optional cause.
    /// </summary>
    public class BoxServerUnSupportException : Exception
    {
        public BoxServerUnSupportException()
        {
        }

        public BoxServerUnSupportException(string message)
            : base(message)
        {
        }

        public BoxServerUnSupportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Carries a device id and, optionally, a box number. The message-only overloads leave the id
    /// at 0.
    /// </summary>
    public class DeviceException : Exception
    {
        public DeviceException()
        {
        }
        public DeviceException(long deviceId, string message)
            : base(message)
        {
            // Records the id without a box number.
            this.DeviceId = deviceId;
        }
        public DeviceException(string boxno, long deviceId, string message)
           : base(message)
        {
            this.BoxNo = boxno;
            // Box number first, then device id, then message.
            this.DeviceId = deviceId;
        }
        public DeviceException(string message)
            : base(message)
        {
        }

        public DeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public long DeviceId { get; private set; }


        public string BoxNo { get; private set; }
    }

    /// <summary>
    /// Adds nothing to Exception beyond its three usual constructors.
    /// </summary>
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException()
        {
        }

        public ErrorCodeException(string message)
            : base(message)
        {
        }

        public ErrorCodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Message texts for the exceptions above. The const entries are copied into each place that
    /// uses them when that code is compiled. The static entries are ordinary fields read at run
    /// time, and because they are not readonly, any code that can see this internal class can
    /// replace their text.
    /// </summary>
    internal class ExceptionConstants
    {
        /// <summary>
        /// A static field, so its text is read at run time and can be reassigned.
        /// </summary>
        public static string ArgumentOutOfRange = "Argument out of range.";
        public static string ArgumentEmpty = "Argument empty";
        public const string BoxOffLine = "Box is offine";

        public const string NotFound = "Not Found";
        public const string BoxGroupNotFound = "Box group not found.";
        public const string BoxGroupOrBoxNotFound = "Box group or box not found";
        public const string BoxMonitorGroupNotFound = "Box monitor group not found.";
        public const string DeviceNotFound = "Device not found.";

        public const string RegisterNotFound = "Register not found.";
        public const string BoxNoFound = "Box not found.";

        public static string UserHasNoPermission = "User has no Permission.";
        public const string MonitorDefNotFound = "Monitor definition point is not found.";
        public const string HasNoPermissionOperate = "No permission operation the box";
        public const string BoxServerNotFound = "Box server not found.";
        public const string BoxHasRegister = "Box has already been registered.";
        public const string BoxGroupNameAlreadyExists = "Box group name already exists.";
        public const string BoxNameIsExists = "Box name already exists.";
        public const string BoxMonitorGroupNameAlreadyExists = "Box monitor group name already exists.";
        public const string BoxPasswordError = "Wrong box password.";
        public const string BoxGroupIsNotExists = "Box group is not exists";
        public const string BoxGroupatLeastOne = "There should be at least one box group.";
        public const string BoxMonitorLeastOne = "Theer should be at least one box monitor group.";
        public const string MonitorNameAlreadyExists = "Monitor name already exists.";
        public const string BoxNotMatch = "Box no is not match.";
        public const string AddMonitorFaild = "Add box monitor failed.";
        public const string BoxAlarmGroupNameAlreadyExists = "Box alarm group name already exists.";
        public const string BoxAlarmGroupNotFound = "Box alarm group is not found.";
        public const string BoxAlarmGroupReferenceAlarmDef = "Box alarm group is reference by Alarm Definition.";

        public const string BoxAlarmTargetNameAlreadyExists = "Box alarm target name already exists.";
        public const string BoxAlarmTargetNotFound = "Box alarm target not found.";
        public const string BoxAlarmDefinitionNotFound = "Box alarm definition item not found.";

        public const string BoxMonitorOnlyRead = "Box monitor point read only";

        public const string BoxMonitorNotFound = "Box monitor point not found";


        public const string UserNameOrPasswordError = "Requeset server faild,please check your username or password.";
        public const string RefreshTokenError = "Refresh Token error,please restart.";
        public const string NoSupportVersion = "Box version not support this command.";
        public const string NetWorkTypeError = "Net work type is not 4G or 2G";
        public const string ControlIsNull = "Control parameters is null";

        public const string HistoryItemIsExists = "History item is exists";
        public const string HisotryNameIsExists = "History item name is exists";
        public const string BoxfirewarenotSupport = "box fireware is not support,please update box fireware";
        public const string AddHistoryFailed = "add history item failed";
        public const string HistoryItemCountMax = "history item count exceed the upper limit";
        public const string BoxIsNotExists = "box is not exists,please check box";
        public const string FormatError = "Argument format error.";
        public static string DMonDataTypeNotSupport = "DMon data type not support";
        public static string DMonNameHasUsedOnBox = "DMon name has used on box";
        public static string PLCDeviceNotExists = "PLC device not exists";
        public static string PLCConfigIsNotExists = "PLC config is not exists";
        public static string PLCRegisterNotExists = "PLC register not exists";
        public static string RegisterMainAddressOutRange = "Register main address out range";
        public static string RegisterNoSubAddress = "Register no subaddress";
        public static string RegisterSubAddressOutRange = "Register subaddress out range";
        public static string RegisterNoSubIndex = "Register no subIndex";
        public static string RegisterSubIndexOutRange = "Register subIndex out range";
        public static string DMonGroupNotExists = "DmonGroup Not Exists";
        public static string AlarmItemDataTypeNotSupport = "Alarm item datatype not support";
        public static string AlarmGrpNotExists = "Alarm group not exists";
        public static string BacthItemCountOutRange = "Bacth item count out of range";
        public static string PlcAliasIsRepeat = "plc alias repetition";
        public static string PLCLocalNameUnUse = "PLC alias cannot be used Loacl";
        public static string PlcMasterSlaveConfigError = "Plc master slave config error";
        public static string DmonNameAmbigous = "More than one dmon items has the same name.";
        public static string ClientNotFound = "FBox Client Id Not Found";
        public static string FeatureNotSupported = "Feature not supported.";
    }
    /// <summary>
    /// Requires a status code along with the message, and has no overload that takes an inner
    /// exception.
    /// </summary>
    public class FeatureException : Exception
    {
        public FeatureException(int statusCode, string message)
            : base(message)
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// A public setter, so the code can be changed after construction, unlike the private-set
        /// context on most types here.
        /// </summary>
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Carries a box number for failures with history items.
    /// </summary>
    public class HistoryItemException : Exception
    {
        public HistoryItemException()
        {
        }

        public HistoryItemException(string message)
            : base(message)
        {
        }

        public HistoryItemException(string boxNo, string message)
            : base(message)
        {
            // Box number first, then message.
            this.BoxNo = boxNo;
        }

        public HistoryItemException(string boxNo, string message, Exception innerException)
            : base(message, innerException)
        {
            this.BoxNo = boxNo;
        }


        /// <summary>
        /// BoxNo has a public setter, so it can also be set or changed after construction.
        /// </summary>
        public string BoxNo { get; set; }

    }

    public class PlcException : Exception
    {
        /// <summary>
        /// The single-string constructor takes a box number, not a message, so such an exception
        /// carries the default text that Exception supplies.
        /// </summary>
        public PlcException(string boxNo)
        {
            this.BoxNo = boxNo;
        }
        /// <summary>
        /// Here the message comes first and the box number second, the reverse of BoxException's
        /// box-number-then-message order.
        /// </summary>
        public PlcException(string message, string boxNo) :
            base(message)
        {
            this.BoxNo = boxNo;
        }
        public PlcException(string message, Exception innerException, string boxNo) :
            base(message, innerException)
        {
            this.BoxNo = boxNo;
        }

        /// <summary>
        /// The only overload without a box number.
        /// </summary>
        public PlcException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        public string BoxNo { get; set; }
    }

    /// <summary>
    /// Carries a box number, a register id and a register name in the combinations the overloads
    /// allow. RegName alone has a public setter.
    /// </summary>
    public class RegisterException : Exception
    {
        public RegisterException()
        {
        }
        /// <summary>
        /// Box number, register name, message, in that order.
        /// </summary>
        public RegisterException(string boxNo, string regName, string message)
            : base(message)
        {
            this.BoxNo = boxNo;
            this.RegName = regName;
        }
        /// <summary>
        /// Message first, then register name, unlike the three-string overload, where the message
        /// comes last.
        /// </summary>
        public RegisterException(string message, string regName)
            : base(message)
        {
            this.RegName = regName;
        }
        /// <summary>
        /// The register name comes after the cause here.
        /// </summary>
        public RegisterException(string message, Exception innerException, string regName) :
            base(message, innerException)
        {
            this.RegName = regName;
        }
        /// <summary>
        /// A long first argument selects the register id, with no box number.
        /// </summary>
        public RegisterException(long registerId, string message)
            : base(message)
        {
            this.RegisterId = registerId;
        }
        /// <summary>
        /// Box number, register id, message, in that order.
        /// </summary>
        public RegisterException(string boxno, long registerId, string message)
           : base(message)
        {
            this.BoxNo = boxno;
            this.RegisterId = registerId;
        }
        public RegisterException(string message)
            : base(message)
        {
        }

        public RegisterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public long RegisterId { get; private set; }

        public string BoxNo { get; private set; }

        public string RegName { get; set; }
    }

   /// <summary>
   /// Token failures carry only a message and an optional cause.
   /// </summary>
   public class TokenException:Exception
    {
        public TokenException()
        {
        }

        public TokenException(string message)
            : base(message)
        {
        }

        public TokenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Login failures carry only a message and an optional cause.
    /// </summary>
    public class LoginFailedException : Exception
    {
        public LoginFailedException()
        {
        }

        public LoginFailedException(string message)
            : base(message)
        {
        }

        public LoginFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
