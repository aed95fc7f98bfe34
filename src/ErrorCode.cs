/*
 * Defines the status codes that an interface call can return, with OK = 200 as the only success
 * value. Every other member carries a System.ComponentModel DescriptionAttribute holding a Chinese
 * message that can be read through reflection. Each value is set explicitly, so declaration order
 * does not matter; for example, CurrentUserEqualTargetUser = 30001 sits among the 30100-range
 * members. Values fall into numeric bands by area: 9994–9999 general, 10000 box, 10050 PLC, 20000
 * monitoring points, 20050 alarms, 20100 history, 30000 and up account/macro/tag/control, 40000
 * files, then 50000, 55000 and 60000. No member equals 0, so default(ErrorCode) matches no named
 * member.
 */
using System.ComponentModel;

namespace ObbeNia
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public enum ErrorCode
    {
       //
       // 摘要:
       //     200，正常返回
        OK = 200,
       //
       // 摘要:
       //     访问频率过快
       [Description("访问频率过快")]
        AccessFrequencyFast = 500,

       //
       // 摘要:
       //     非拥有者
       [Description("非拥有者")]
        NoOwnerForBox = 9994,

       //
       // 摘要:
       //     用户不存在
       [Description("用户不存在")]
        UserNotExists = 9995,
       //
       // 摘要:
       //     参数超出范围
       [Description("参数异常")]
        ArgumentOutOfRange = 9996,
       //
       // 摘要:
       //     参数格式不正确
       [Description("参数格式不正确")]
        FormatError = 9997,
       //
       // 摘要:
       //     无权操作该 Fbox
       [Description("无权操作该FBox")]
        UserHasNoPermission = 9998,
       //
       // 摘要:
       //     参数为空
       [Description("参数为空")]
        ArgumentEmpty = 9999,


        // 10000
        /// <summary>
        ///  Fbox未连接
        /// </summary>
        [Description("FBox未连接")]
        BoxUnConnect = 10000,

        /// <summary>
        /// FBox离线
        /// </summary>
        [Description("FBox离线")]
        BoxOffLine = 10001,

        /// <summary>
        /// FBox不存在
        /// </summary>
        [Description("FBox不存在")]
        BoxIsExists = 10002,


        //
        // 摘要:
        //     FBox已经别别人添加
        [Description(" FBox已经别别人添加")]
        BoxHasAddByOther = 10003,

        //
        // 摘要:
        //     无权操作该 FBox
        [Description("无权操作该FBox")]
        BoxHasNoPermission = 10004,

        /// <summary>
        ///  FBox未绑定
        /// </summary>
        [Description(" FBox未绑定")]
        BoxUnBind = 10005,

        //
        // 摘要:
        //     FBox密码错误
        [Description("FBox密码错误")]
        BoxPasswordError = 10006,

        //
        // 摘要:
        //     FBox设备不存在
        [Description("FBox设备不存在")]
        BoxDeviceNotExists = 10007,

        //
        // 摘要:
        //     FBox固件不支持
        [Description("FBox固件不支持")]
        BoxfirmwareNotSupport = 10008,

        //
        // 摘要:
        //     FBox超时
        [Description("FBox超时")]
        BoxCommandTimeout = 10009,

        //
        // 摘要:
        //     FBox未找到
        [Description("FBox未找到")]
        BoxNotFound = 10010,

        //
        // 摘要:
        ///     远程停机寄存器数量错误
        [Description("远程停机寄存器数量错误")]
        ShutDownVarCountError = 10011,


        //
        // 摘要:
        //     FBox注册错误
        [Description("FBox注册错误")]
        BoxRegistrationError = 10012,
        //
        // 摘要:
        //     FBox删除错误
        [Description("FBox删除错误")]
        BoxUnregistrationError = 10013,

        //
        // 摘要:
        //     FBox会话不存在
        [Description("FBox会话不存在")]
        BoxSessionNotFound = 10014,

        //
        // 摘要:
        //     替换的盒子号码一样
        [Description("替换的盒子号码一样")]
        ReplaceBoxEqually = 10015,

        //
        // 摘要:
        ///     盒子类型不一样
        [Description("盒子类型不一样")]
        BoxTypeNotEqually = 10016,

        //
        // 摘要:
        //     盒子别名重复
        [Description("盒子别名重复")]
        BoxAliasRepeat = 10017,

        //
        // 摘要:
        ///     存在不属于自己的盒子
        [Description("存在不属于自己的盒子")]
        BoxUnBelongAccount = 10018,

        //
        // 摘要:
        //     盒子分組不存在
        [Description("盒子分組不存在")]
        BoxGroupNotExists = 10019,

        //
        // 摘要:
        //     盒子分组名称重复
        [Description("盒子分组名称重复")]
        BoxGroupNameAlreadyExists = 10020,

        //
        // 摘要:
        //     盒子分组必须保证一个
        [Description("盒子分组必须保证一个")]
        BoxGroupMustKeepOne = 10021,

        //
        // 摘要:
        //     盒子分组下有盒子
        [Description("盒子分组下有盒子")]
        BoxGroupHasBoxs = 10022,

        //
        // 摘要:
        //     盒子已经被自己添加
        [Description("盒子已经被自己添加")]
        BoxHasAddedBySelf = 10023,

        //
        // 摘要:
        //     用户不存在
        [Description("用户不存在")]
        UserNotFound = 10024,

        //
        // 摘要:
        //     盒子是别人分享的，不能由该账号分享给别人
        [Description("盒子是别人分享的，不能由该账号分享给别人")]
        BoxGivenByOthers = 10025,

        //
        // 摘要:
        //     盒子已经被分享给该账号了
        [Description("盒子已经被分享给该账号了")]
        BoxHasSharedToAccount = 10026,

        //
        // 摘要:
        //     盒子分享失败
        [Description("盒子分享失败")]
        BoxSharedFailed = 10027,

        //
        // 摘要:
        //     分享盒子未找到
        [Description("分享盒子未找到")]
        SharedBoxNotFound = 10028,

        // 10050

        //
        // 摘要:
        //     PLC设备不存在
        [Description("PLC设备不存在")]
        PLCDeviceNotExists = 10050,

        //
        // 摘要:
        //     PLC别名重复
        [Description("PLC别名重复")]
        PLCAliasIsRepeat = 10051,

        //
        // 摘要:
        //     设备名称不能使用 Local
        [Description("设备名称不能使用 Local")]
        PLCLocalNameUnUse = 10052,

        //
        // 摘要:
        //     网络通道重复使用
        [Description("网络通道重复使用")]
        PlcChannelPortNoIsRepeat = 10053,

        //
        // 摘要:
        //     配置文件中PLC不存在
        [Description("配置文件中PLC不存在")]
        PLCConfigIsNotExists = 10054,

        //
        // 摘要:
        //     PLC寄存器不存在
        [Description("PLC寄存器不存在")]
        PLCRegisterNotExists = 10055,

        //
        // 摘要:
        //     数据类型与寄存器不匹配
        [Description("数据类型与寄存器不匹配")]
        DataTypeRegisterNotMatch = 10056,

        //
        // 摘要:
        //     PLC主从设备配置错误
        [Description("PLC主从设备配置错误")]
        PlcMasterSlaveTypeError = 10057,

        //
        // 摘要:
        //     SingalR的ClientId不存在
        [Description("SingalR的ClientId不存在")]
        SignalRClientNotFound = 10058,

        //
        // 摘要:
        //     数据清除错误
        [Description("数据清除错误")]
        BoxDataClearError = 10059,

        //
        // 摘要:
        //     该类盒子不允许下载PLC配置
        [Description("该类盒子不允许下载PLC配置")]
        BoxUnSupportDownloadPlcConfig = 10060,


        /// 20000

        // 监控

        //
        // 摘要:
        //     监控条目名称已经被使用
        [Description("监控点条目名称已经被使用")]
        DMonNameHasUsedOnBox = 20000,

        //
        // 摘要:
        //     监控分组不存在
        [Description("监控点分组不存在")]
        DMonGroupNotExists = 20001,

        //
        // 摘要:
        //     寄存器主地址超出范围
        [Description("寄存器主地址超出范围")]
        RegisterMainAddressOutRange = 20002,


        //
        // 摘要:
        //     数据类型不支持
        [Description("数据类型不支持")]
        DMonDataTypeNotSupport = 20003,

        //
        // 摘要:
        //     寄存器不支持子地址
        [Description("寄存器不支持子地址")]
        RegisterNoSubAddress = 20004,


        //
        // 摘要:
        //     寄存器不支持索引地址
        [Description("寄存器不支持索引地址")]
        RegisterNoSubIndex = 20005,

        //
        // 摘要:
        //     寄存器子地址超过范围
        [Description("寄存器子地址超过范围")]
        RegisterSubAddressOutRange = 20006,


        //
        // 摘要:
        //     寄存器索引地址超过范围
        [Description("寄存器索引地址超过范围")]
        RegisterSubIndexOutRange = 20007,

        //
        // 摘要:
        //     监控条目不存在
        [Description("监控点条目不存在")]
        DMonItemNotExists = 20008,

        //
        // 摘要:
        //     监控项不可写
        [Description("监控点不可写入")]
        DMonItemCannotWrite = 20009,

        //
        // 摘要:
        //     写启动监控点数据出错。
        [Description("监控点写值错误")]
        DmonWriteValueError = 20010,

        
        //
        // 摘要:
        //     监控点数超出上限
        [Description("超出上限")]
        BatchItemCountOutRange = 20011,


        //
        // 摘要:
        //     监控点名称过长
        [Description("监控点名称长度超出限制")]
        DmonNameLengthBeyondLimit = 20012,


        //
        // 摘要:
        //     监控点名称重复
        [Description("多于一条监控点有相同的名称")]
        DmonNameAmbiguous = 20013,


        //
        // 摘要:
        //     监控点分组名称已经存在
        [Description("监控点分组名称已经存在")]
        DmonGroupNameAlreadyExists = 20014,


        ///
        // 摘要:
        //     不支持字写位操作
        [Description("不支持字写位操作")]
        DmonValueCannotWriteBitValue = 20015,

        //
        // 摘要:
        //     字写位操作失败
        [Description("字写位操作失败")]
        DmonValueWriteBitValueFailed = 20016,

        //
        // 摘要:
        //     数据类型不支持字写位操作
        [Description("数据类型不支持字写位操作")]
        DmonValueWriteBitValueDataTypeError = 20017,

        //
        // 摘要:
        //     字写位操作至少对一个进行写
        [Description("字写位操作至少对一个进行写")]
        DmonValueWriteBitAtLeastOne = 20018,

        //
        // 摘要:
        //     字写位操作超过字的最大位数
        [Description("字写位操作超过字的最大位数")]
        DmonValueWriteValueBeyondMaxBitIndex = 20019,

        
        //
        // 摘要:
        //     监控点分组超过上限
        [Description("监控点分组超过上限")]
        DmonGroupBeyondMaxCount = 20020,


        //
        // 摘要:
        //     导入的监控点条目超过上线
        [Description("导入的监控点条目超过上线")]
        ImportDmonItemCountBeyondUpperLimit = 20021,


        /// 20050

        // 报警点

        //
        // 摘要:
        //     报警点条目数据类型不支持
        [Description("报警条目数据类型不支持")]
        AlarmItemDataTypeNotSupport = 20050,

        //
        // 摘要:
        //     报警分组不存在
        [Description("报警分组不存在")]
        AlarmGrpNotExists = 20051,


        //
        // 摘要:
        //     报警项不存在
        [Description("报警条目不存在")]
        AlarmItemNotExists = 20052,


        //
        // 摘要:
        //     报警点的数量达到了限制
        [Description("超出上限")]
        AlarmEventCountUpperLimit = 20053,

        //
        // 摘要:
        //     报警点条目名称已经存在
        [Description("报警条目名称已经存在")]
        AlarmItemNameExists = 20054,


        //
        // 摘要:
        //     报警点条目名称过长
        [Description("报警名称长度超出限制")]
        AlarmNameLengthBeyondLimit = 20055,

        /// 20100

        // 历史记录

        //
        // 摘要:
        //     记录条目数已到上限。
        [Description("历史记录条目超出上限")]
        HistoryItemCountBeyondUpperLimit = 20100,

        //
        // 摘要:
        //     数据类型不支持。
        [Description("历史纪录不支持的数据类型")]
        HistoryItemDataTypeNotSupport = 20101,

        /// 20102
        [Description("历史记录使能设置数据类型不支持")]
        HistoryItemContrtolDataTypeNotSupport = 20102,

        //
        // 摘要:
        //     未找到记录条目。
        [Description("历史记录条目不存在")]
        HistoryItemNotExists = 20103,

        //
        ///     记录条目名称已经被使用。
        [Description("历史记录条目名称已经被使用")]
        HistoryItemNameHasUsed = 20104,

        //
        // 摘要:
        //     记录条目地址已经被使用
        [Description("历史记录条目地址已经被使用")]
        HistoryItemRegisterAddressHasUsed = 20105,

        //
        // 摘要:
        //     一次获取的历史记录数超限。
        [Description("超过历史记录数据获取条目限制")]
        ExceededHistoryDataCountLimit = 20106,

        //
        // 摘要:
        //     控制数据类型不支持。
        [Description("历史记录的控制数据类型不支持")]
        HistoryControlOptionsDataTypeNotSupport = 20107,

        //
        // 摘要:
        //     历史记录条目名称长度过长
        [Description("历史条目称长度超出限制")]
        HdataNameLengthBeyondLimit = 20108,

        //
        // 摘要:
        //     历史记录未添加采集通道
        [Description("历史记录通道没有添加")]
        HdataItemChannelHasNotAdded = 20109,

        //
        // 摘要:
        //         历史极力通道超过上限
        [Description("历史极力通道超过上限")]
        HdataItemChannelCountHasLimit = 20110,

        //
        // 摘要:
        //         历史记录通道名称已经被使用
        [Description("通道名称已经被使用")]
        HdataChannelNameHasUsed = 20111,

        //
        // 摘要:
        //         历史记录通道名称超过上限
        [Description("通道名称超过上限")]
        HdataChannelNameLengthBeyondLimit = 20112,

        //
        ///     历史记录条目名称为空
        [Description("历史记录名称为空")]
        HdataItemNameEmtpy = 20113,

        //
        // 摘要:
        //     历史记录条目不存在
        [Description("历史记录条目不存在")]
        HdataItemNotExists = 20114,


        //
        // 摘要:
        //     历史记录通道不支持修改数据类型
        [Description("历史记录通道不支持修改数据类型")]
        HdataChannelNotSupportChangeDataType = 20115,

        //
        // 摘要:
        //     历史记录通道不支持修改寄存器
        [Description("历史记录通道不支持修改寄存器")]
        HdataChannelNotSupportChangeRegister = 20116,

        //
        // 摘要:
        //     历史记录通道不支持修改设备
        [Description("历史记录通道不支持修改PLC设备")]
        HdataChannelNotSupportChangedDevice = 20117,


        //
        // 摘要:
        //     不支持历史记录的多通道模式
        [Description("不支持历史记录多通道")]
        NotSupportHdataChannels = 20118,

        //
        // 摘要:
        ///     不支持老的历史记录定义
        [Description("不支持老的历史记录")]
        NotSupportHdataDef = 20119,

        //
        // 摘要:
        //     历史记录通道不存在
        [Description("通道不存在")]
        HdataChannelsNotExists = 20120,


        //
        // 摘要:
        //     使能未配置
        [Description("使能未配置")]
        HdataControlOptionsNotConfig = 20121,

        // 30000

        //
        // 摘要:
        //     修改域名时失败
        [Description("更新域名失败")]
        ChangeBoxUrlFailed = 30000,

        // 账户报警 

        //
        // 摘要:
        //     账户报警联系人组已经存在
        [Description("报警联系人组名已经存在")]
        AlarmContactGroupNameExists = 30050,

        //
        // 摘要:
        //     账户报警联系人组不存在
        [Description("报警联系人不存在")]
        AlarmContactGroupNotExists = 30051,

        //
        // 摘要:
        //     账户报警联系人已经存在
        [Description("联系人已经存在")]
        AlarmContactNameExists = 30052,

        //
        // 摘要:
        //     账户报警联系人不存在
        [Description("联系人不存在")]
        AlarmContactNotExists = 30053,

        //
        // 摘要:
        //     账户报警联系人组下有联系人
        [Description("组下存在联系人")]
        ContactGroupHasContact = 30054,

        //
        // 摘要:
        //     盒子报警分组名已经存在
        [Description("报警分组名称已经存在")]
        BoxAlarmGroupNameExists = 30055,

        //
        // 摘要:
        //     报警联系人不存在
        [Description("报警联系人有不存在的")]
        AlarmContactHasNotFound = 30056,

        //
        // 摘要:
        //     报警分组不存在
        [Description("报警分组不存在")]
        BoxAlarmGroupNotExists = 30057,

        //
        // 摘要:
        //     报警分组下，有报警项
        [Description("报警分组下存在报警条目")]
        AlarmItemHasExistsCannotRemoveGroup = 30058,

        //
        // 摘要:
        //     报警分组至少要有一条记录
        [Description("报警分组必须有一条记录")]
        BoxAlarmGroupMustKeepOne = 30059,


        // 宏指令

        //
        // 摘要:
        //     宏指令名称已经存在
        [Description("盒子宏指令名称已经存在")]
        BoxMacroScriptNameHasExists = 30100,


        //
        // 摘要:
        //     宏指令不存在
        [Description("宏指令不存在")]
        BoxMarcoScriptNotExists = 30101,

        //
        // 摘要:
        //     宏指令被引用
        [Description("宏指令被引用")]
        BoxMacroScriptHasReference = 30102,

        //
        ///     宏指令无法撤销
        [Description("宏指令无法撤销")]
        BoxMarcoScriptCanNotRevert = 30103,

        //
        ///     宏执行规则不存在
        [Description("宏执行规则不存在")]
        BoxMacroExecutePlanNotExists = 30104,


        //
        ///     没有上次快照记录
        [Description("没有上一次发布的快照")]
        EdageComputingHasNoSnapshot = 30105,

        /// <summary>
        /// 不支持设备标签地址
        /// </summary>
        [Description("不支持设备标签地址")]
        UnSupportDeviceLabelAddress = 30106,

        /// <summary>
        /// 设备标签地址不存在
        /// </summary>
        [Description("设备标签地址不存在")]
        DeviceTagAddressNotFound = 30107,

        /// <summary>
        /// 设备标签名称重复
        /// </summary>
        [Description("设备标签名称重复")]
        DeviceTagNameRepeate = 30108,

        /// <summary>
        /// 设备标签文件为空
        /// </summary>
        [Description("设备标签文件为空")]
        DeviceTagFileEmpty = 30109,

        /// <summary>
        /// 设备标签不存在
        /// </summary>
        [Description("设备标签不存在")]
        DeviceTagNotFound = 30110,

        //
        ///     文件中未找到设备标签对应的配置
        [Description("文件中未找到设备标签配置")]
        FileUnFoundDeviceTag = 30112,

        //
        ///     盒子不支持设备标签
        [Description("盒子不支持设备标签")]
        BoxNotSupportDeviceTag = 30113,


        //
        ///     用户与目标用户一致，无法移交
        [Description("当前用户与目标用户一致,无法移交")]
        CurrentUserEqualTargetUser = 30001,
        //
        // 摘要:
        //     找不到指定的地址滤项。
        [Description("地址标签未找到")]
        AddressTagNotFound = 30150,
        //
        // 摘要:
        //     地址滤项有重复的名称。
        [Description("地址标签存在重名")]
        AddressTagNameHasRepeat = 30151,
        //
        // 摘要:
        //     地址滤项名称长度超出上限。
        [Description("地址标签名称长度超过上限")]
        AddressTagNameLengthExceedLimit = 30152,
        //
        // 摘要:
        //     用地址滤项引用的其他对象导致操作不能完成。
        [Description("地址标签被引用")]
        AddressTagHasReference = 30153,

        //
        ///     地址滤项数据类型不允许被更新。
        [Description("地址标签数据类型不能被更新")]
        AddressTagDataTypeCanNotModify = 30154,

        //
        // 摘要:
        //     不支持指定的数据类型进行按位索引操作。
        [Description("数据类型不支持按位索引")]
        DataTypeUnSupportBitIndex = 30200,

        //
        // 摘要:
        //     位索引超出范围。
        [Description("索引位超过范围")]
        BitIndexOutOfRange = 30201,

        //
        //     控制分组名称已经存在。
        [Description("控制分组名称已经存在")]
        ControlGroupNameAlreadyExists = 30300,

        //
        //     控制分组选项超过100。
        [Description("控制项超过100")]
        ControlGroupOptionBeyondMax = 30301,


        //
        //     控制分组不存在。
        [Description("控制分组不存在")]
        ControlGroupNotFound = 30302,

        //
        //     控制分组名称超过长度限制。
        [Description("分组名称长度超过上限")]
        ControlGroupNameBeyondMaxLength = 30303, 

        // 
        /// 控制选项下，没有找到对应的的控制条目
        [Description("控制条目不存在")]
        ControlItemNotFound = 30304,

        // 
        /// 多写数值中，有相同的字典key存在。
        [Description("多写值存在相同的条目")]
        MultiWriteValueHasDuplicatedKeys = 30305,

        // 40000
        //
        // 摘要:
        //     文件格式异常
        [Description("文件格式错误")]
        FileFormateError = 40000,

        //
        //     文件数据错误
        [Description("文件数据错误")]
        FileDataError = 40001,

        //
        //  删除历史记录报警失败。

        [Description("删除报警历史失败")]
        DeleteAlarmEventFailed = 50000,

        // 
        //  盒子校时失败

        [Description("盒子校时失败")]
        BoxTimngFailed = 55000,

        //
        //  盒子定位仅支持 2g 或者 4g 联网
        [Description("盒子定位仅支持2g或者4g联网")]
        BoxLoactionOnlySupport2GOr4G = 55001,

 //
        //  获取地理位置信息失败
        [Description("获取地理位置失败")]
        GetBoxLoactionFailed = 55002,


        /// <summary>
        /// ServerError = 60000 is the last member and has the highest value, and it has no trailing
        /// comma, so any member added after it needs one. Descriptions are not unique: "用户不存在"
        /// marks both 9995 and 10024, and "无权操作该FBox" marks both 9998 and 10004. A text-to-code
        /// reverse lookup would therefore be ambiguous. OK is the only member without a
        /// DescriptionAttribute, so a reflection lookup on it finds no attribute.
        /// </summary>
        [Description("服务器异常")]
        ServerError = 60000
    }
}
