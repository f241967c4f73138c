-- departments: root 公司总部 (Father_GUID '0'), children 办公室/生产部/技术部; Tree = GUID path
insert into DB_DEPARTMENT (GUID, DWMC, DWDM, Father_ID, Father_GUID, Tree) values ('d0000000-0000-0000-0000-000000000001', '公司总部', 'GSZB', 0, '0', 'd0000000-0000-0000-0000-000000000001')
GO
insert into DB_DEPARTMENT (GUID, DWMC, DWDM, Father_ID, Father_GUID, Tree) values ('d0000000-0000-0000-0000-000000000002', '办公室', 'BGS', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000002'), ('d0000000-0000-0000-0000-000000000003', '生产部', 'SCB', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000003'), ('d0000000-0000-0000-0000-000000000004', '技术部', 'JSB', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000004')
GO
-- users
insert into USERMNG (GUID, 登录名, 姓名, 单位名称, 单位代码, 联系电话, 二级部门代码, 二级部门名称, 角色, 涉密级别, 功能代码, 禁止) values ('a0000000-0000-0000-0000-000000000001', 'dagly', '王档案', '办公室', 'BGS', '13800000001', 'BGS', '办公室', '档案管理员', '核心', '''DAJY_EJGL''', 0), ('a0000000-0000-0000-0000-000000000002', 'zhangsan', '张三', '生产部', 'SCB', '13800000002', 'SCB', '生产部', '生产部档案员', '一般', '''DAJY_EJGL''', 0), ('a0000000-0000-0000-0000-000000000003', 'lisi', '李四', '技术部', 'JSB', '13800000003', 'JSB', '技术部', '技术部档案员', '非密', '', 0)
GO
-- role → visible second-level departments
insert into AMS_ROLE_EJBM (角色名, 二级部门代码) values ('档案管理员', 'BGS'), ('档案管理员', 'SCB'), ('档案管理员', 'JSB')
GO
-- global upload types
insert into DocUserFileType (UserID, FileType) values (0, '.pdf'), (0, '.doc'), (0, '.docx'), (0, '.jpg'), (0, '.xls'), (0, '.xlsx')
GO
-- 密级 and file-type dictionaries, serial-number rules
insert into shuxing (路径, 名称) values ('MJ', '密级')
GO
insert into jiedian (sid, 名称, SerNum) select id, '非密', 1 from shuxing where 路径='MJ'
GO
insert into jiedian (sid, 名称, SerNum) select id, '内部', 2 from shuxing where 路径='MJ'
GO
insert into jiedian (sid, 名称, SerNum) select id, '秘密', 3 from shuxing where 路径='MJ'
GO
insert into jiedian (sid, 名称, SerNum) select id, '机密', 4 from shuxing where 路径='MJ'
GO
insert into shuxing (路径, 名称) values ('WJLX', '文件类型')
GO
insert into jiedian (sid, 名称, SerNum) select id, '.pdf', 1 from shuxing where 路径='WJLX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '.doc', 2 from shuxing where 路径='WJLX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '.docx', 3 from shuxing where 路径='WJLX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '.jpg', 4 from shuxing where 路径='WJLX'
GO
insert into SERNUMRULE (类型, 格式) values ('档案二级移交单', 'YJD-{项目号}-')
GO
insert into SERNUMRULE (类型, 格式) values ('档案二级移交单-个人', 'YJD-{登录名}-')
GO

-- == configuration (issue 3) ==

-- dropdown codes besides MJ / WJLX: 保管期限, 项目类型, 阶段
insert into shuxing (路径, 名称) values ('BGQX', '保管期限'), ('XMLX', '项目类型'), ('JD', '阶段')
GO
insert into jiedian (sid, 名称, SerNum) select id, '永久', 1 from shuxing where 路径='BGQX' union all select id, '长期', 2 from shuxing where 路径='BGQX' union all select id, '短期', 3 from shuxing where 路径='BGQX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '科研', 1 from shuxing where 路径='XMLX' union all select id, '基建', 2 from shuxing where 路径='XMLX' union all select id, '管理', 3 from shuxing where 路径='XMLX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '立项', 1 from shuxing where 路径='JD' union all select id, '设计', 2 from shuxing where 路径='JD' union all select id, '施工', 3 from shuxing where 路径='JD' union all select id, '验收', 4 from shuxing where 路径='JD'
GO
-- each department's archivist role searches that department's archive
insert into AMS_ROLE_EJBM (角色名, 二级部门代码) values ('生产部档案员', 'SCB'), ('技术部档案员', 'JSB')
GO
-- query designer: operation log, recycle bins, project picker (width 0 = data field without a grid column)
insert into SYS_QUERYDESIGN (guid, 名称, 表名, 主键, 字段, 默认排序, 条件) values
('c0000000-0000-0000-0000-000000000001', '操作日志', 'SYS_OPERATELOG', 'ID', '创建时间:140,姓名:80,类别:220,内容:420,IP:100', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000002', '回收站-项目', 'AMS_Document_XM_Del', 'ID', '项目号:100,项目名称:200,阶段:80,状态:60,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000003', '回收站-案卷', 'AMS_Document_AJ_Del', 'ID', '案卷号:100,案卷名称:200,密级:60,状态:60,移交单编号:150,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000004', '回收站-文件', 'AMS_Document_WJ_Del', 'ID', '文件编号:100,文件名称:200,密级:60,状态:60,移交单编号:150,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000005', '回收站-移交单', 'AMS_Document_YJ_Del', 'ID', '移交单编号:150,项目号:100,项目名称:200,文件数:60,案卷数:60,状态:60,创建人:80,创建时间:140', '创建时间 desc', ''),
('3de04054-254e-454d-90cc-b917d73638eb', '文书档案归档移交', 'AMS_Document_XM', 'ID', 'id:0,guid:0,项目号:100,项目名称:200,项目负责人:80,阶段:80,状态:60,创建时间:140', '创建时间 desc', ' and 二级部门代码=@当前二级部门代码')
GO
-- search grid columns of AMS_Document_WJ for everyone (二级部门代码 and 登录名 '')
insert into AMS_BMCOL (二级部门代码, 登录名, 表名, 列名, 别名, 宽度, 对齐, 排序号, 可排序, 可查询) values
('', '', 'AMS_Document_WJ', '文件编号', '文件编号', 120, 'left', 1, 1, 1),
('', '', 'AMS_Document_WJ', '文件名称', '题名', 220, 'left', 2, 1, 1),
('', '', 'AMS_Document_WJ', '项目号', '项目号', 100, 'left', 3, 1, 1),
('', '', 'AMS_Document_WJ', '项目名称', '项目名称', 160, 'left', 4, 1, 1),
('', '', 'AMS_Document_WJ', '案卷号', '案卷号', 100, 'left', 5, 1, 1),
('', '', 'AMS_Document_WJ', '责任者', '责任者', 80, 'left', 6, 0, 1),
('', '', 'AMS_Document_WJ', '密级', '密级', 60, 'center', 7, 1, 0),
('', '', 'AMS_Document_WJ', '保管期限', '保管期限', 70, 'center', 8, 1, 0),
('', '', 'AMS_Document_WJ', '年度', '年度', 60, 'center', 9, 1, 0),
('', '', 'AMS_Document_WJ', '移交单编号', '移交单编号', 150, 'left', 10, 1, 1)
GO

-- == end configuration ==


-- == workflow (issue 4) ==
-- workflows: 0-11 二级借阅 (form AMS_Document_WJ_apply), 0-12 档案移交接收 (form AMS_DOCUMENT_YJ, BorrowInfo.defaultborrowworkflowname)
insert into WORKFLOW (流程编号, SID, 流程名称, 表单, 编号列) values ('0-11', 'default', '二级借阅', 'AMS_Document_WJ_apply', '编号'), ('0-12', 'default', '档案移交接收', 'AMS_DOCUMENT_YJ', '移交单编号')
GO
insert into WORKFLOWNODE (流程ID, 节点名称, 起始节点, 属性, 办理角色, 序号) select ID, '申请', '是', '普通', '', 1 from WORKFLOW
GO
insert into WORKFLOWNODE (流程ID, 节点名称, 起始节点, 属性, 办理角色, 序号) select ID, '借阅审核', '否', '普通', '档案管理员', 2 from WORKFLOW where 流程编号 = '0-11'
GO
insert into WORKFLOWNODE (流程ID, 节点名称, 起始节点, 属性, 办理角色, 序号) select ID, '归档处事审核意见', '否', '普通', '档案管理员', 2 from WORKFLOW where 流程编号 = '0-12'
GO
-- form numbers (WorkflowControl.GetNewID)
insert into SERNUMRULE (类型, 格式) values ('流程0-11', 'JY{日期}-'), ('流程0-12', 'YJJS{日期}-')
GO

-- == end workflow ==


-- == AJ (issue 5) ==

-- == end AJ ==


-- == File (issue 6) ==

-- == end File ==


-- == Person (issue 7) ==

-- Excel import template 文书档案归档移交: 名称 are AMS_DOCUMENT_WJ columns; sheetName/bigTitle describe the sheet, not columns
insert into NSWIZGBYJFL (说明) values ('文书档案归档移交')
GO
insert into ExcelModel_ML (ExcelModel_ID, 名称, 长度, 说明, 类型, 必填, sernum) select ID, 'sheetName', 0, '文书档案归档移交', 'txt', '否', 0 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, 'bigTitle', 0, '文书档案归档移交目录', 'txt', '否', 0 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '文件编号', 120, '文件编号', 'txt', '是', 1 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '文件名称', 200, '文件题名', 'txt', '是', 2 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '责任者', 100, '责任者', 'txt', '否', 3 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '形成日期', 90, '形成日期：yyyy-MM-dd', 'date', '否', 4 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '密级', 60, '密级：非密/内部/秘密/机密', 'txt', '是', 5 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '保管期限', 60, '保管期限', 'txt', '否', 6 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '页数', 50, '页数', 'int', '否', 7 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '只有电子文件', 60, '只有电子文件：是/否', 'txt', '否', 8 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '原件借阅状态', 60, '由只有电子文件得出', 'txt', '否', 9 from NSWIZGBYJFL where 说明='文书档案归档移交'
 union all select ID, '备注', 150, '备注', 'txt', '否', 10 from NSWIZGBYJFL where 说明='文书档案归档移交'
GO
-- query designer: my files and my transfer orders (loadWJList, loadYJDList write every column of 表名 themselves,
-- so 字段 names only the row number), files of a project (getProjectFiles_Ml)
insert into SYS_QUERYDESIGN (guid, 名称, 表名, 主键, 字段, 默认排序, 条件) values
('c0000000-0000-0000-0000-000000000011', '我的文件', 'AMS_Document_WJ', 'ID', 'default_xh:40', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000012', '我的移交单', 'AMS_Document_YJ', 'ID', 'default_xh:40', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000013', '项目下的文件', 'AMS_Document_WJ', 'ID', '文件编号:120,文件名称:220,责任者:80,项目名称:160,状态:60,创建时间:140', 'ID desc', '')
GO

-- == end Person ==

