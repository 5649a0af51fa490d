-- Stand-in for the Configuration Manager site database (SQL Server), which can't be had here:
-- a SQLite database with the tables and columns that the program's default SQL names, and a few
-- rows. stubs/sccmrepo builds it and makes it the ODBC data source SCCM (connect string DSN=SCCM).
-- Name columns compare without regard to case, as SQL Server's default collation does.

CREATE TABLE Collections (CollectionID TEXT, CollectionName TEXT COLLATE NOCASE);
INSERT INTO Collections VALUES
  ('P0100001', 'All Workstations'), ('P0100002', 'Building A'), ('P0100003', 'Building B'),
  ('P0100004', 'Room 101'), ('P0100005', 'Room 102'), ('P0100006', 'Servers'),
  ('P0100007', 'O''Brien Lab');

-- RuleType 1: a device, 3: an included collection.
CREATE TABLE Collection_Rules (CollectionID TEXT, QueryName TEXT COLLATE NOCASE, RuleType INTEGER);
INSERT INTO Collection_Rules VALUES
  ('P0100001', 'Building A', 3), ('P0100001', 'Building B', 3),
  ('P0100002', 'Room 101', 3), ('P0100002', 'Room 102', 3), ('P0100002', 'PCA-ADMIN', 1),
  ('P0100003', 'PCB-01', 1), ('P0100003', 'PCB-02', 1),
  ('P0100004', 'PC101-01', 1), ('P0100004', 'PC101-02', 1),
  ('P0100005', 'PC102-01', 1),
  ('P0100006', 'SRV01', 1),
  ('P0100007', 'PCB-01', 1);

CREATE TABLE v_Collection (CollectionID TEXT, Name TEXT COLLATE NOCASE);
INSERT INTO v_Collection SELECT CollectionID, CollectionName FROM Collections;

CREATE TABLE v_R_System (ResourceID INTEGER, Name0 TEXT COLLATE NOCASE, Netbios_Name0 TEXT,
  Active0 INTEGER, Operating_System_Name_and0 TEXT, Build01 TEXT, Client_Version0 TEXT,
  Distinguished_Name0 TEXT, Is_Virtual_Machine0 INTEGER);
INSERT INTO v_R_System VALUES
  (16777217, 'PC101-01', 'PC101-01', 1, 'Microsoft Windows NT Workstation 10.0', '10.0.19045', '5.00.9122.1000', 'CN=PC101-01,OU=Room 101,DC=corp,DC=example', 0),
  (16777218, 'PC101-02', 'PC101-02', 1, 'Microsoft Windows NT Workstation 10.0', '10.0.22631', '5.00.9122.1000', 'CN=PC101-02,OU=Room 101,DC=corp,DC=example', 0),
  (16777219, 'PC102-01', 'PC102-01', 1, 'Microsoft Windows NT Workstation 10.0', '10.0.19045', '5.00.9106.1000', 'CN=PC102-01,OU=Room 102,DC=corp,DC=example', 1),
  (16777220, 'PCA-ADMIN', 'PCA-ADMIN', 0, 'Microsoft Windows NT Workstation 10.0', '10.0.19045', '5.00.9106.1000', 'CN=PCA-ADMIN,OU=Building A,DC=corp,DC=example', 0),
  (16777221, 'PCB-01', 'PCB-01', 1, 'Microsoft Windows NT Workstation 10.0', '10.0.22631', '5.00.9122.1000', 'CN=PCB-01,OU=Building B,DC=corp,DC=example', 0),
  (16777222, 'PCB-02', 'PCB-02', 1, 'Microsoft Windows NT Workstation 10.0', '10.0.22631', '5.00.9122.1000', 'CN=PCB-02,OU=Building B,DC=corp,DC=example', 1),
  (16777223, 'SRV01', 'SRV01', 1, 'Microsoft Windows NT Server 10.0', '10.0.20348', '5.00.9122.1000', 'CN=SRV01,OU=Servers,DC=corp,DC=example', 1);

CREATE TABLE v_FullCollectionMembership (CollectionID TEXT, ResourceID INTEGER);
INSERT INTO v_FullCollectionMembership
  SELECT CR.CollectionID, VS.ResourceID FROM Collection_Rules AS CR, v_R_System AS VS
  WHERE CR.RuleType = 1 AND CR.QueryName = VS.Name0;

CREATE TABLE v_Add_Remove_Programs (ResourceID INTEGER, DisplayName0 TEXT, InstallDate0 TEXT,
  Publisher0 TEXT, Version0 TEXT);
INSERT INTO v_Add_Remove_Programs VALUES
  (16777217, 'Adobe Acrobat Reader DC', '20240105', 'Adobe Inc.', '24.001.20604'),
  (16777217, 'Microsoft Office Professional Plus 2016', '20230310', 'Microsoft Corporation', '16.0.4266.1001'),
  (16777217, 'VLC media player 3.0.20', '20231112', 'VideoLAN', '3.0.20'),
  (16777218, 'Microsoft Office Professional Plus 2019 - de-de', '20220601', 'Microsoft Corporation', '16.0.10402.20023'),
  (16777219, 'VLC media player 3.0.18', '20221020', 'VideoLAN', '3.0.18'),
  (16777219, 'Microsoft Office Professional Plus 2016', '', 'Microsoft Corporation', '16.0.4266.1001'),
  (16777221, 'Adobe Acrobat Reader DC', '20240220', 'Adobe Inc.', '24.001.20615'),
  (16777221, 'Microsoft Office LTSC Professional Plus 2021 - de-de', '20230915', 'Microsoft Corporation', '16.0.14332.20615');

CREATE TABLE v_GS_LOGICAL_DISK (ResourceID INTEGER, DeviceID0 TEXT, DriveType0 INTEGER,
  Description0 TEXT, Size0 INTEGER, FreeSpace0 INTEGER);
INSERT INTO v_GS_LOGICAL_DISK VALUES
  (16777217, 'C:', 3, 'Local Fixed Disk', 244198, 3500),
  (16777218, 'C:', 3, 'Local Fixed Disk', 488281, 120000),
  (16777221, 'C:', 3, 'Local Fixed Disk', 122070, 2048),
  (16777221, 'D:', 5, 'CD-ROM Disc', 0, 0);

CREATE TABLE v_GS_NETWORK_ADAPTER_CONFIGURATION (ResourceID INTEGER, DNSHostName0 TEXT COLLATE NOCASE,
  MACAddress0 TEXT, IPAddress0 TEXT, DefaultIPGateway0 TEXT, DHCPEnabled0 INTEGER);
INSERT INTO v_GS_NETWORK_ADAPTER_CONFIGURATION VALUES
  (16777217, 'PC101-01', '00:15:5D:01:01:01', '10.1.1.11', '10.1.1.1', 1),
  (16777218, 'PC101-02', '00:15:5D:01:01:02', '10.1.1.12', '10.1.1.1', 1),
  (16777219, 'PC102-01', '00:15:5D:01:02:01', '10.1.2.11', '10.1.2.1', 0),
  (16777221, 'PCB-01', '00:15:5D:02:00:01', '10.2.0.11', '10.2.0.1', 1);

CREATE TABLE vWorkstationStatus (Name TEXT COLLATE NOCASE, ClientVersion TEXT, LastDDR TEXT,
  LastPolicyRequest TEXT);
INSERT INTO vWorkstationStatus VALUES
  ('PC101-01', '5.00.9122.1000', '2026-12-01 08:12:00', '2026-12-12 07:55:10'),
  ('PC101-02', '5.00.9122.1000', '2026-11-30 09:02:00', '2026-12-12 08:01:44'),
  ('PC102-01', '5.00.9106.1000', '2026-11-28 10:40:00', '2026-12-11 16:20:05');

CREATE TABLE v_GS_OPERATING_SYSTEM (ResourceID INTEGER, Caption0 TEXT, BuildNumber0 TEXT,
  LastBootUpTime0 TEXT, Organization0 TEXT, RegisteredUser0 TEXT);
INSERT INTO v_GS_OPERATING_SYSTEM VALUES
  (16777217, 'Microsoft Windows 10 Enterprise', '19045', '2026-12-10 07:30:00', 'Example Corp', 'IT'),
  (16777218, 'Microsoft Windows 11 Enterprise', '22631', '2026-12-11 07:45:00', 'Example Corp', 'IT'),
  (16777219, 'Microsoft Windows 10 Enterprise', '19045', '2026-12-09 08:05:00', 'Example Corp', 'IT'),
  (16777221, 'Microsoft Windows 11 Enterprise', '22631', '2026-12-12 06:58:00', 'Example Corp', 'IT');

CREATE TABLE v_GS_WORKSTATION_STATUS (ResourceID INTEGER, TimeStamp TEXT);
INSERT INTO v_GS_WORKSTATION_STATUS VALUES
  (16777217, '2026-12-10 07:40:00'), (16777218, '2026-12-11 07:50:00'),
  (16777219, '2026-12-09 08:15:00'), (16777221, '2026-12-12 07:05:00');

CREATE TABLE v_CIErrorDetails (ResourceID INTEGER, ErrorCode INTEGER);
INSERT INTO v_CIErrorDetails VALUES
  (16777217, 1603), (16777218, -2147024891), (16777219, 87654321);

CREATE TABLE v_ContentInfo (ContentSource TEXT, SourceSize INTEGER);
INSERT INTO v_ContentInfo VALUES
  ('\\fs01\sources\apps\AcrobatReader\', 412560), ('\\fs01\sources\apps\VLC\', 41230),
  ('\\fs01\sources\apps\VLC\', 41230), ('\\fs01\sources\drivers\empty\', 0);

CREATE TABLE v_ApplicationAssignment (ApplicationName TEXT, CollectionName TEXT,
  LastModifiedBy TEXT, LastModificationTime TEXT);
INSERT INTO v_ApplicationAssignment VALUES
  ('Adobe Acrobat Reader DC', 'All Workstations', 'CORP\admin', '2026-10-02 11:20:00'),
  ('VLC media player', 'Room 101', 'CORP\admin', '2026-11-15 14:03:00');

CREATE TABLE v_DeploymentSummary (SoftwareName TEXT, CollectionName TEXT, NumberSuccess INTEGER,
  NumberTotal INTEGER, DeploymentTime TEXT, ModificationTime TEXT);
INSERT INTO v_DeploymentSummary VALUES
  ('Adobe Acrobat Reader DC', 'All Workstations', 5, 6, '2026-10-02 12:00:00', '2026-10-02 11:20:00'),
  ('VLC media player', 'Room 101', 2, 2, '2026-11-15 15:00:00', '2026-11-15 14:03:00'),
  ('Servers Baseline', 'Servers', 0, 0, '2026-11-20 09:00:00', '2026-11-20 08:30:00');

CREATE TABLE v_GS_COMPUTER_SYSTEM (ResourceID INTEGER, Name0 TEXT COLLATE NOCASE);
INSERT INTO v_GS_COMPUTER_SYSTEM SELECT ResourceID, Name0 FROM v_R_System;

CREATE TABLE v_GS_PRINTER_DEVICE (ResourceID INTEGER, Caption0 TEXT, CapabilityDescriptions0 TEXT,
  DriverName0 TEXT, PortName0 TEXT);
INSERT INTO v_GS_PRINTER_DEVICE VALUES
  (16777217, 'HP LaserJet 4th floor', 'Copies, Color, Duplex', 'HP Universal Printing PCL 6', 'IP_10.1.0.50'),
  (16777219, 'Room 102 Label Printer', 'Copies', 'ZDesigner', 'USB001');

CREATE TABLE v_MeteredFiles (MeteredFileID INTEGER, ProductName TEXT, FileName TEXT,
  FileVersion TEXT, MeteredFileVersion TEXT);
INSERT INTO v_MeteredFiles VALUES
  (1, 'Microsoft Visio', 'VISIO.EXE', '16.0.4266.1001', '16.*'),
  (2, 'Microsoft Project', 'WINPROJ.EXE', '16.0.4266.1001', '16.*');

CREATE TABLE v_MonthlyUsageSummary (FileID INTEGER, TimeKey INTEGER);
INSERT INTO v_MonthlyUsageSummary VALUES (1, 202101), (1, 202102), (2, 202103), (2, 202201);

CREATE TABLE v_MeteredProductRule (RuleID INTEGER, ProductName TEXT, OriginalFileName TEXT,
  FileName TEXT, FileVersion TEXT, LanguageID INTEGER, Enabled INTEGER);
INSERT INTO v_MeteredProductRule VALUES
  (16777216, 'Microsoft Visio', 'VISIO.EXE', 'VISIO.EXE', '16.*', 65535, 1),
  (16777217, 'Microsoft Project', 'WINPROJ.EXE', 'WINPROJ.EXE', '16.*', 65535, 0);

CREATE TABLE EP_Malware (MachineID INTEGER, DetectionTime TEXT, ActionTime TEXT,
  ProductVersion TEXT, ThreatName TEXT, Path TEXT, CleaningAction INTEGER,
  ExecutionStatus INTEGER, ActionSuccess INTEGER, ErrorCode INTEGER);
INSERT INTO EP_Malware VALUES
  (16777218, '2026-12-05 10:11:12', '2026-12-05 10:11:40', '4.18.24090.11',
   'Trojan:Win32/Wacatac.B!ml', 'file:_C:\Users\user\Downloads\setup.exe', 2, 1, 1, 0);
