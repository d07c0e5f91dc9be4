USE garbelia;
DELETE FROM DataInfo;
INSERT INTO DataInfo VALUES
('01', '仓储管理', 'SKWMS', '已购买', '2020-01-01', '2020-12-31', 0, 0),
('02', '播种系统', 'DPS', '未购买', '2020-01-01', '2020-12-31', 1, 0);
