-- Test data for 004 SelectForms: tables and stand-in stored procedures of the host WMS database (MariaDB).
CREATE DATABASE IF NOT EXISTS selectforms CHARACTER SET utf8mb4;
USE selectforms;

DROP TABLE IF EXISTS goods;
CREATE TABLE goods (spid INT PRIMARY KEY, spbh VARCHAR(20), spmch VARCHAR(50), shpgg VARCHAR(50), shengccj VARCHAR(50));
INSERT INTO goods VALUES (1, 'SP001', '阿莫西林胶囊', '0.25g*24粒', '华北制药'), (2, 'SP002', '布洛芬缓释胶囊', '0.3g*20粒', '中美史克'),
  (3, 'SP003', '维生素C片', '0.1g*100片', '华北制药');
DROP TABLE IF EXISTS company;
CREATE TABLE company (id INT PRIMARY KEY, code VARCHAR(20), name VARCHAR(50));
INSERT INTO company VALUES (1, 'C01', '鸿运医药'), (2, 'C02', '康泰物流');
DROP TABLE IF EXISTS huozhu;
CREATE TABLE huozhu (id INT PRIMARY KEY, company_code VARCHAR(20), code VARCHAR(20), name VARCHAR(50));
INSERT INTO huozhu VALUES (1, 'C01', 'H01', '鸿运一部'), (2, 'C01', 'H02', '鸿运二部'), (3, 'C02', 'H03', '康泰货主');
DROP TABLE IF EXISTS area;
CREATE TABLE area (id INT PRIMARY KEY, ckbh VARCHAR(20), code VARCHAR(20), name VARCHAR(50));
INSERT INTO area VALUES (1, 'CK01', 'A01', '拣货区'), (2, 'CK01', 'A02', '存储区'), (3, 'CK02', 'B01', '退货区');

DROP PROCEDURE IF EXISTS SYRERIA_WMS_SelectGoods;
DROP PROCEDURE IF EXISTS SYRERIA_WMS_SelectCompany;
DROP PROCEDURE IF EXISTS SYRERIA_WMS_SelectArea;
DELIMITER //
CREATE PROCEDURE SYRERIA_WMS_SelectGoods(IN type VARCHAR(20), IN code VARCHAR(50), IN factory VARCHAR(50))
BEGIN
  IF type = '商品' THEN
    SELECT spid, spbh AS `spbh《商品编号`, spmch AS `spmch《商品名称`, shpgg AS `shpgg《规格`, shengccj AS `shengccj《生产厂家`, spid AS `WMSID《0`
      FROM goods WHERE spbh LIKE CONCAT('%', IFNULL(code, ''), '%') ORDER BY spid;
  ELSE
    SELECT shengccj AS `shengccj《生产厂家`, MIN(spid) AS `WMSID《0`
      FROM goods WHERE shengccj LIKE CONCAT('%', IFNULL(factory, ''), '%') GROUP BY shengccj ORDER BY 2;
  END IF;
END//
CREATE PROCEDURE SYRERIA_WMS_SelectCompany(IN type VARCHAR(20), IN company VARCHAR(50), IN huozhu VARCHAR(50))
BEGIN
  IF type = '选择企业' THEN
    SELECT code AS `key`, name AS `text`, id AS `WMSID《0`
      FROM company WHERE name LIKE CONCAT('%', IFNULL(company, ''), '%') ORDER BY id;
  ELSE
    SELECT code AS `key《编码`, name AS `text《货主`, id AS `WMSID《0`
      FROM huozhu WHERE company_code = company AND name LIKE CONCAT('%', IFNULL(huozhu, ''), '%') ORDER BY id;
  END IF;
END//
-- type '库区': areas matching the text, of warehouse ck when ck is not NULL
CREATE PROCEDURE SYRERIA_WMS_SelectArea(IN type VARCHAR(20), IN area VARCHAR(50), IN ck VARCHAR(20))
BEGIN
  SELECT code AS `key`, name AS `text`, id AS `WMSID《0`
    FROM area WHERE type = '库区' AND (ck IS NULL OR ckbh = ck) AND name LIKE CONCAT('%', IFNULL(area, ''), '%') ORDER BY id;
END//
DELIMITER ;
