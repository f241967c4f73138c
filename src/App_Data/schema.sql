-- projects, case files, files, transfer sheets; *_Del and Received_* copy whole rows, so their ID is a plain int
create table AMS_Document_XM (ID int identity(1,1) primary key, guid nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 项目负责人 nvarchar(200), 项目类型 nvarchar(200), 密级 nvarchar(50), 归档人 nvarchar(200), 阶段 nvarchar(200), 状态 nvarchar(50), 项目开始时间 nvarchar(50), 项目结束时间 nvarchar(50), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime)
GO
create table AMS_Document_AJ (ID int identity(1,1) primary key, guid nvarchar(50), xmguid nvarchar(50), 案卷号 nvarchar(200), 案卷名称 nvarchar(500), 柜架号 nvarchar(200), 责任者 nvarchar(200), 保管期限 nvarchar(50), 密级 nvarchar(50), 归档人 nvarchar(200), 归档部门 nvarchar(200), 所属部门 nvarchar(200), 条码 nvarchar(200), 接收时间 nvarchar(50), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 项目负责人 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, 总页数 int, 文件数 int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max))
GO
create table AMS_Document_WJ (ID int identity(1,1) primary key, guid nvarchar(50), xmguid nvarchar(50), ajguid nvarchar(50), pguid nvarchar(50), 文件编号 nvarchar(200), 文件名称 nvarchar(500), 保密编号 nvarchar(200), 二级序号 nvarchar(50), 责任者 nvarchar(500), 归档部门 nvarchar(200), 密级 nvarchar(50), 保管期限 nvarchar(50), 页数 int, 形成日期 nvarchar(50), 年度 nvarchar(50), 归档人 nvarchar(200), 条码 nvarchar(200), 案卷号 nvarchar(200), 案卷标题 nvarchar(500), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, SerNum int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max), 添加类型 nvarchar(50), 选中移交状态 nvarchar(50), 接收人 nvarchar(200), 接收时间 datetime, 接收部门 nvarchar(200), 接收人联系电话 nvarchar(50), 移交人信息 nvarchar(200), ElectronicNum int, Electronic nvarchar(50), 只有电子文件 nvarchar(50), 原件借阅状态 nvarchar(50))
GO
create table AMS_Document_YJ (ID int identity(1,1) primary key, guid nvarchar(50), xmguid nvarchar(50), 移交单编号 nvarchar(200), 项目号 nvarchar(200), 项目名称 nvarchar(200), 文件数 int, 案卷数 int, 序号 int, 条码 nvarchar(200), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 状态 nvarchar(50), 移交人 nvarchar(200), 移交时间 datetime, 接收人 nvarchar(200), 接收时间 datetime, 接收部门 nvarchar(200), 接收人联系电话 nvarchar(50))
GO
create table AMS_Document_XM_Del (ID int, guid nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 项目负责人 nvarchar(200), 项目类型 nvarchar(200), 密级 nvarchar(50), 归档人 nvarchar(200), 阶段 nvarchar(200), 状态 nvarchar(50), 项目开始时间 nvarchar(50), 项目结束时间 nvarchar(50), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime)
GO
create table AMS_Document_AJ_Del (ID int, guid nvarchar(50), xmguid nvarchar(50), 案卷号 nvarchar(200), 案卷名称 nvarchar(500), 柜架号 nvarchar(200), 责任者 nvarchar(200), 保管期限 nvarchar(50), 密级 nvarchar(50), 归档人 nvarchar(200), 归档部门 nvarchar(200), 所属部门 nvarchar(200), 条码 nvarchar(200), 接收时间 nvarchar(50), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 项目负责人 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, 总页数 int, 文件数 int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max))
GO
create table AMS_Document_WJ_Del (ID int, guid nvarchar(50), xmguid nvarchar(50), ajguid nvarchar(50), pguid nvarchar(50), 文件编号 nvarchar(200), 文件名称 nvarchar(500), 保密编号 nvarchar(200), 二级序号 nvarchar(50), 责任者 nvarchar(500), 归档部门 nvarchar(200), 密级 nvarchar(50), 保管期限 nvarchar(50), 页数 int, 形成日期 nvarchar(50), 年度 nvarchar(50), 归档人 nvarchar(200), 条码 nvarchar(200), 案卷号 nvarchar(200), 案卷标题 nvarchar(500), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, SerNum int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max), 添加类型 nvarchar(50), 选中移交状态 nvarchar(50), 接收人 nvarchar(200), 接收时间 datetime, 接收部门 nvarchar(200), 接收人联系电话 nvarchar(50), 移交人信息 nvarchar(200), ElectronicNum int, Electronic nvarchar(50), 只有电子文件 nvarchar(50), 原件借阅状态 nvarchar(50))
GO
create table AMS_Document_YJ_Del (ID int, guid nvarchar(50), xmguid nvarchar(50), 移交单编号 nvarchar(200), 项目号 nvarchar(200), 项目名称 nvarchar(200), 文件数 int, 案卷数 int, 序号 int, 条码 nvarchar(200), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 状态 nvarchar(50), 移交人 nvarchar(200), 移交时间 datetime, 接收人 nvarchar(200), 接收时间 datetime, 接收部门 nvarchar(200), 接收人联系电话 nvarchar(50))
GO
create table AMS_Document_Received_AJ (ID int, guid nvarchar(50), xmguid nvarchar(50), 案卷号 nvarchar(200), 案卷名称 nvarchar(500), 柜架号 nvarchar(200), 责任者 nvarchar(200), 保管期限 nvarchar(50), 密级 nvarchar(50), 归档人 nvarchar(200), 归档部门 nvarchar(200), 所属部门 nvarchar(200), 条码 nvarchar(200), 接收时间 nvarchar(50), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 项目负责人 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, 总页数 int, 文件数 int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max))
GO
create table AMS_Document_Received_WJ (ID int, guid nvarchar(50), xmguid nvarchar(50), ajguid nvarchar(50), pguid nvarchar(50), 文件编号 nvarchar(200), 文件名称 nvarchar(500), 保密编号 nvarchar(200), 二级序号 nvarchar(50), 责任者 nvarchar(500), 归档部门 nvarchar(200), 密级 nvarchar(50), 保管期限 nvarchar(50), 页数 int, 形成日期 nvarchar(50), 年度 nvarchar(50), 归档人 nvarchar(200), 条码 nvarchar(200), 案卷号 nvarchar(200), 案卷标题 nvarchar(500), 备注 nvarchar(max), 二级部门名称 nvarchar(200), 二级部门代码 nvarchar(50), 项目号 nvarchar(200), 项目名称 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 修改时间 datetime, SerNum int, 移交单编号 nvarchar(200), 移交人 nvarchar(200), 移交时间 datetime, 驳回人 nvarchar(200), 驳回时间 nvarchar(50), 驳回原因 nvarchar(max), 添加类型 nvarchar(50), 选中移交状态 nvarchar(50), 接收人 nvarchar(200), 接收时间 datetime, 接收部门 nvarchar(200), 接收人联系电话 nvarchar(50), 移交人信息 nvarchar(200), ElectronicNum int, Electronic nvarchar(50), 只有电子文件 nvarchar(50), 原件借阅状态 nvarchar(50))
GO
-- transfer logs
create table AMS_Document_YJ_Log (ID int identity(1,1) primary key, 移交单编号 nvarchar(200), 操作 nvarchar(50), 操作时间 nvarchar(50), 操作人 nvarchar(200))
GO
create table AMS_Document_AJ_YJ_Log (ID int identity(1,1) primary key, 移交单编号 nvarchar(200), ajguid nvarchar(50), 案卷号 nvarchar(200), 案卷名称 nvarchar(500), 操作 nvarchar(50), 操作时间 nvarchar(50), 操作人 nvarchar(200))
GO
create table AMS_Document_WJ_YJ_Log (ID int identity(1,1) primary key, 移交单编号 nvarchar(200), wjguid nvarchar(50), 文件编号 nvarchar(200), 文件名称 nvarchar(500), 操作 nvarchar(50), 操作时间 nvarchar(50), 操作人 nvarchar(200))
GO
-- borrowing (WJ_apply must share no column name with the jieyue+WJ derived table of AmsDocumentWork myborrow)
create table AMS_Document_jieyue (ID int identity(1,1) primary key, guid nvarchar(50), PGguid nvarchar(50), wjguid nvarchar(50), taskid nvarchar(50), 条码 nvarchar(200), 借出人 nvarchar(200), 借出人username nvarchar(200), 借出人二级部门代码 nvarchar(50), 借出人二级部门 nvarchar(200), 借出时间 datetime, 到期时间 datetime, 是否归还 nvarchar(50), 归还时间 datetime, 二级部门代码 nvarchar(50), 二级部门名称 nvarchar(200))
GO
create table AMS_Document_WJ_apply (ID int identity(1,1) primary key, guid nvarchar(50), 编号 nvarchar(200), 联系方式 nvarchar(50), 借阅原因 nvarchar(max), 借阅人姓名 nvarchar(200), 创建人 nvarchar(200), 创建时间 datetime default getdate(), delflag int default 0)
GO
create table AMS_Document_WJ_select (ID int identity(1,1) primary key, username nvarchar(200), 二级部门代码 nvarchar(50), 二级部门名称 nvarchar(200), selectID int)
GO
-- request items: id is the AMS_Document_jieyue ID (written by sumbit and insertselect)
create table 借阅申请_借阅单目录信息 (id int primary key, pguid nvarchar(50), wjguid nvarchar(50), 下载 int default 0, 浏览 int default 0, 原件 int default 0, 原件借阅 int default 0)
GO
-- users, departments, permissions, operation log
create table USERMNG (USERMNG_ID int identity(1,1) primary key, GUID nvarchar(50), 登录名 nvarchar(200), 姓名 nvarchar(200), 单位名称 nvarchar(200), 单位代码 nvarchar(50), 联系电话 nvarchar(50), 二级部门代码 nvarchar(50), 二级部门名称 nvarchar(200), 角色 nvarchar(500), 涉密级别 nvarchar(50), 功能代码 nvarchar(max), 禁止 int default 0)
GO
create table DB_DEPARTMENT (ID int identity(1,1) primary key, GUID nvarchar(50), DWMC nvarchar(200), DWDM nvarchar(50), Father_ID int, Father_GUID nvarchar(50), Tree nvarchar(500))
GO
create table AMS_ROLE_EJBM (ID int identity(1,1) primary key, 角色名 nvarchar(200), 二级部门代码 nvarchar(50))
GO
create table SYS_OPERATELOG (ID int identity(1,1) primary key, guid nvarchar(50), 登录名 nvarchar(200), 姓名 nvarchar(200), 二级部门代码 nvarchar(50), 二级部门名称 nvarchar(200), IP nvarchar(50), 类别 nvarchar(200), 内容 nvarchar(max), 备注 nvarchar(max), 创建时间 datetime default getdate())
GO
create view V_BUser as select u.USERMNG_ID, u.GUID, d.GUID as Father_GUID, u.登录名, u.姓名, u.单位名称, u.单位代码, u.二级部门代码, u.二级部门名称, u.禁止 from USERMNG u left join DB_DEPARTMENT d on d.DWDM = u.单位代码
GO
-- upload types, Excel import templates, audit opinions, workflow attachments, contract module
create table DocUserFileType (ID int identity(1,1) primary key, UserID int, FileType nvarchar(50))
GO
create table NSWIZGBYJFL (ID int identity(1,1) primary key, 说明 nvarchar(200))
GO
create table ExcelModel_ML (ID int identity(1,1) primary key, ExcelModel_ID int, 名称 nvarchar(200), 长度 int, 说明 nvarchar(max), 类型 nvarchar(50), 必填 nvarchar(50), sernum int)
GO
create table auditgreen (ID int identity(1,1) primary key, auditman nvarchar(200), auditname nvarchar(200), auditgreen nvarchar(max), audittime datetime)
GO
create table WORKFLOWUPLOADFILE (ID int identity(1,1) primary key, guid nvarchar(50), pguid nvarchar(50), 文件名 nvarchar(500), 路径 nvarchar(max), 文件长度 nvarchar(50), 类型 nvarchar(50), 上传人 nvarchar(200), 上传时间 datetime default getdate())
GO
create table HTGK_XM (ID int identity(1,1) primary key, GUID nvarchar(50), 项目编号 nvarchar(200), 项目名称 nvarchar(200), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 备注 nvarchar(max))
GO
create table HTGK_WJ (ID int identity(1,1) primary key, GUID nvarchar(50), HTGK_XM_GUID nvarchar(50), 文件类型 nvarchar(50), 文件名称 nvarchar(500), 状态 nvarchar(50), 创建人 nvarchar(200), 创建时间 datetime default getdate(), 备注 nvarchar(max))
GO
-- code dictionary (属性 shuxing / 节点 jiedian), serial numbers
create table shuxing ( id int identity(1,1) primary key, 路径 nvarchar(50), 名称 nvarchar(100) )
GO
create table jiedian ( ID int identity(1,1) primary key, sid int, 名称 nvarchar(100), SerNum int )
GO
create table SERNUMRULE ( ID int identity(1,1) primary key, 类型 nvarchar(100), 格式 nvarchar(200) )
GO
create table SERNUMCOUNT ( ID int identity(1,1) primary key, 前缀 nvarchar(200), 当前值 int )
GO

-- == configuration (issue 3) ==

-- query designer: a list page names its configuration with ?guid=; 字段 is "列名:宽度,…" in display order
create table SYS_QUERYDESIGN (ID int identity(1,1) primary key, guid nvarchar(50), 名称 nvarchar(200), 表名 nvarchar(200), 主键 nvarchar(50), 字段 nvarchar(max), 默认排序 nvarchar(200), 条件 nvarchar(max))
GO
-- grid columns per 二级部门代码 / 登录名 / 表名 ('' = default for all), alias 别名 → column 列名
create table AMS_BMCOL (ID int identity(1,1) primary key, 二级部门代码 nvarchar(50) default '', 登录名 nvarchar(200) default '', 表名 nvarchar(200), 列名 nvarchar(200), 别名 nvarchar(200), 宽度 int default 100, 对齐 nvarchar(20) default 'left', 排序号 int, 可排序 int default 1, 可查询 int default 1)
-- recycle bin: deleted rows are kept in *_Del (a trigger stands alone in its batch)
GO
create trigger TR_XM_Del on AMS_Document_XM after delete as insert into AMS_Document_XM_Del select * from deleted
GO
create trigger TR_AJ_Del on AMS_Document_AJ after delete as insert into AMS_Document_AJ_Del select * from deleted
GO
create trigger TR_WJ_Del on AMS_Document_WJ after delete as insert into AMS_Document_WJ_Del select * from deleted
GO
create trigger TR_YJ_Del on AMS_Document_YJ after delete as insert into AMS_Document_YJ_Del select * from deleted
GO

-- == end configuration ==


-- == workflow (issue 4) ==
-- workflow definitions (流程编号 = lcbh; SID = 二级部门代码, 'default' serves the rest; 表单 = form table, 编号列 = its number column), nodes, tasks
-- task: Workstatus 1 已办 / 2 待办 / 3 在办; Delflag 0 = deleted or withdrawn (执行结果 撤回); 属性 普通 / 知会 / 驳回; 办理人 = login name
create table WORKFLOW (ID int identity(1,1) primary key, 流程编号 nvarchar(50), SID nvarchar(50), 流程名称 nvarchar(200), 表单 nvarchar(200), 编号列 nvarchar(200))
GO
create table WORKFLOWNODE (ID int identity(1,1) primary key, 流程ID int, 节点名称 nvarchar(200), 起始节点 nvarchar(10), 属性 nvarchar(50), 办理角色 nvarchar(200), 序号 int)
GO
create table WORKFLOWTASK (ID int identity(1,1) primary key, 流程ID int, 表单guid nvarchar(50), 编号 nvarchar(200), 任务名称 nvarchar(200), 起始节点 nvarchar(10), 属性 nvarchar(50), 办理人 nvarchar(200), Workstatus int, Delflag int default 1, 执行结果 nvarchar(50), 创建时间 datetime default getdate())
GO
-- messages (SendMSG.SendMessage)
create table SYS_MESSAGE (ID int identity(1,1) primary key, 类别 nvarchar(200), 发送人 nvarchar(200), 接收人 nvarchar(200), 内容 nvarchar(max), 发送时间 datetime default getdate(), 已读 int default 0)
GO
-- borrowing-request items; 当前阶段 = node of the request's latest live task
create view V_erBorrow as select jy.ID as id, jy.ID as jyID, jy.PGguid, wj.项目号, wj.项目名称, wj.案卷号, wj.案卷标题, wj.文件编号, wj.文件名称, wj.创建时间, ap.编号, (select top 1 t.任务名称 from WORKFLOWTASK t where t.表单guid = ap.guid and t.Delflag <> 0 order by t.ID desc) as 当前阶段 from AMS_Document_jieyue jy inner join AMS_Document_WJ wj on wj.guid = jy.wjguid inner join AMS_Document_WJ_apply ap on ap.guid = jy.PGguid
GO

-- == end workflow ==


-- == AJ (issue 5) ==

-- == end AJ ==


-- == File (issue 6) ==

-- == end File ==


-- == Person (issue 7) ==

-- == end Person ==

