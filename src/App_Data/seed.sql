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

-- dropdown codes besides MJ / WJLX: 保管期限, 项目类型, 阶段
insert into shuxing (路径, 名称) values ('BGQX', '保管期限'), ('XMLX', '项目类型'), ('JD', '阶段')
GO
insert into jiedian (sid, 名称, SerNum) select id, '永久', 1 from shuxing where 路径='BGQX' union all select id, '长期', 2 from shuxing where 路径='BGQX' union all select id, '短期', 3 from shuxing where 路径='BGQX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '科研', 1 from shuxing where 路径='XMLX' union all select id, '基建', 2 from shuxing where 路径='XMLX' union all select id, '管理', 3 from shuxing where 路径='XMLX'
GO
insert into jiedian (sid, 名称, SerNum) select id, '立项', 1 from shuxing where 路径='JD' union all select id, '设计', 2 from shuxing where 路径='JD' union all select id, '施工', 3 from shuxing where 路径='JD' union all select id, '验收', 4 from shuxing where 路径='JD'
GO
-- ordinary users search the archive of their own department
insert into AMS_ROLE_EJBM (角色名, 二级部门代码) values ('普通用户', 'SCB'), ('普通用户', 'JSB')
GO
-- query designer: operation log, recycle bins, project picker (width 0 = data field without a grid column)
insert into SYS_QUERYDESIGN (guid, 名称, 表名, 主键, 字段, 默认排序, 条件) values
('c0000000-0000-0000-0000-000000000001', '操作日志', 'SYS_OPERATELOG', 'ID', '创建时间:140,姓名:80,类别:220,内容:420,IP:100', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000002', '回收站-项目', 'AMS_Document_XM_Del', 'ID', '项目号:100,项目名称:200,阶段:80,状态:60,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000003', '回收站-案卷', 'AMS_Document_AJ_Del', 'ID', '案卷号:100,案卷名称:200,密级:60,状态:60,移交单编号:150,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000004', '回收站-文件', 'AMS_Document_WJ_Del', 'ID', '文件编号:100,文件名称:200,密级:60,状态:60,移交单编号:150,创建人:80,创建时间:140', '创建时间 desc', ''),
('c0000000-0000-0000-0000-000000000005', '回收站-移交单', 'AMS_Document_YJ_Del', 'ID', '移交单编号:150,项目号:100,项目名称:200,文件数:60,案卷数:60,状态:60,创建人:80,创建时间:140', '创建时间 desc', ''),
('3de04054-254e-454d-90cc-b917d73638eb', '文书档案归档移交', 'AMS_Document_XM', 'ID', 'id:0,guid:0,项目号:100,项目名称:200,项目负责人:80,阶段:80,状态:60,创建时间:140', '创建时间 desc', '')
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

-- == end workflow ==


-- == AJ (issue 5) ==

-- == end AJ ==


-- == File (issue 6) ==

-- == end File ==


-- == Person (issue 7) ==

-- == end Person ==

