-- departments: root 公司总部 (Father_GUID '0'), children 办公室/生产部/技术部; Tree = GUID path
insert into DB_DEPARTMENT (GUID, DWMC, DWDM, Father_ID, Father_GUID, Tree) values ('d0000000-0000-0000-0000-000000000001', '公司总部', 'GSZB', 0, '0', 'd0000000-0000-0000-0000-000000000001')
GO
insert into DB_DEPARTMENT (GUID, DWMC, DWDM, Father_ID, Father_GUID, Tree) values ('d0000000-0000-0000-0000-000000000002', '办公室', 'BGS', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000002'), ('d0000000-0000-0000-0000-000000000003', '生产部', 'SCB', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000003'), ('d0000000-0000-0000-0000-000000000004', '技术部', 'JSB', 1, 'd0000000-0000-0000-0000-000000000001', 'd0000000-0000-0000-0000-000000000001,d0000000-0000-0000-0000-000000000004')
GO
-- users
insert into USERMNG (GUID, 登录名, 姓名, 单位名称, 单位代码, 联系电话, 二级部门代码, 二级部门名称, 角色, 涉密级别, 功能代码, 禁止) values ('a0000000-0000-0000-0000-000000000001', 'dagly', '王档案', '办公室', 'BGS', '13800000001', 'BGS', '办公室', '档案管理员', '核心', '''DAJY_EJGL''', 0), ('a0000000-0000-0000-0000-000000000002', 'zhangsan', '张三', '生产部', 'SCB', '13800000002', 'SCB', '生产部', '普通用户', '一般', '''DAJY_EJGL''', 0), ('a0000000-0000-0000-0000-000000000003', 'lisi', '李四', '技术部', 'JSB', '13800000003', 'JSB', '技术部', '普通用户', '非密', '', 0)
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

-- == end Person ==

