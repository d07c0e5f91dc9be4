-- CalvaRia task database: orders handed over by the warehouse system (dzbq_hz/dzbq_mx) and basket numbers.
CREATE DATABASE IF NOT EXISTS calvaria_task CHARACTER SET utf8mb4;
USE calvaria_task;
DROP TABLE IF EXISTS dzbq_hz, dzbq_mx, caldetia_wms_jhlzh;
CREATE TABLE dzbq_hz (ID INT NOT NULL PRIMARY KEY, Job_No VARCHAR(50), rwbs VARCHAR(50), fhtbh VARCHAR(50), bgyrq VARCHAR(30),
  jhwctime VARCHAR(30), jkbs INT, tms INT, up_bj VARCHAR(20));
CREATE TABLE dzbq_mx (ID INT NOT NULL PRIMARY KEY, Job_No VARCHAR(50), jwh VARCHAR(50), shl INT, sjshl INT, shans VARCHAR(50),
  spid VARCHAR(50), dj_sn VARCHAR(50), color VARCHAR(20), djbh VARCHAR(50), dw VARCHAR(20), jhwctime VARCHAR(30), jkbs INT,
  lzh VARCHAR(50), PickupName VARCHAR(50), pihao VARCHAR(50), shengccj VARCHAR(100), spmch VARCHAR(100), Shpgg VARCHAR(100), yxqz VARCHAR(30));
CREATE TABLE caldetia_wms_jhlzh (createtime VARCHAR(30), fhtbh VARCHAR(50), zcwbh VARCHAR(50), zt INT, Job_No VARCHAR(50), lzh VARCHAR(50), is_qr VARCHAR(10));
