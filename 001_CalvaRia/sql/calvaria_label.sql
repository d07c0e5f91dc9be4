-- CalvaRia label database: label mapping, zones, pickers, and the cache of pulled orders.
CREATE DATABASE IF NOT EXISTS calvaria_label CHARACTER SET utf8mb4;
USE calvaria_label;
DROP TABLE IF EXISTS LempFenZuTable, LempContectTable, RfidBindHumanTable, JianHuoLanZiHao, BiaoQianHcHz, BiaoQianHcMx;
CREATE TABLE LempFenZuTable (FenZu VARCHAR(50) NOT NULL PRIMARY KEY, XuHao INT);
CREATE TABLE LempContectTable (Id INT AUTO_INCREMENT PRIMARY KEY, FenZu VARCHAR(50), Jwh VARCHAR(50), GatewayID INT,
  NodeAddr VARCHAR(20), LempType INT, XiangDao VARCHAR(50), ThirdAddr INT, Color INT NULL, Hang VARCHAR(20), Lie VARCHAR(20), `Interval` INT);
CREATE TABLE RfidBindHumanTable (UID VARCHAR(50) NOT NULL PRIMARY KEY, DzyName VARCHAR(50));
CREATE TABLE JianHuoLanZiHao (createtime VARCHAR(30), fhtbh VARCHAR(50), zcwbh VARCHAR(50), zt INT, Job_No VARCHAR(50), lzh VARCHAR(50), is_qr VARCHAR(10));
CREATE TABLE BiaoQianHcHz (ID INT NOT NULL PRIMARY KEY, Job_No VARCHAR(50), rwbs VARCHAR(50), fhtbh VARCHAR(50), bgyrq VARCHAR(30),
  jhwctime VARCHAR(30), jkbs INT, tms INT, up_bj VARCHAR(20));
CREATE TABLE BiaoQianHcMx (ID INT NOT NULL PRIMARY KEY, Job_No VARCHAR(50), jwh VARCHAR(50), shl INT, sjshl INT, shans VARCHAR(50),
  spid VARCHAR(50), dj_sn VARCHAR(50), color VARCHAR(20), djbh VARCHAR(50), dw VARCHAR(20), jhwctime VARCHAR(30), jkbs INT,
  lzh VARCHAR(50), PickupName VARCHAR(50), pihao VARCHAR(50), shengccj VARCHAR(100), spmch VARCHAR(100), Shpgg VARCHAR(100), yxqz VARCHAR(30));
