-- 003 AllCanPaint: print-plan schema (MariaDB). dbo.gsetup holds the mode switch; the plan tables
-- live in the host WMS database (here `allcanpaint`).
CREATE DATABASE IF NOT EXISTS dbo CHARACTER SET utf8mb4;
DROP TABLE IF EXISTS dbo.gsetup;
CREATE TABLE dbo.gsetup (mkbh VARCHAR(20), shezdm VARCHAR(50), shezmc VARCHAR(50), shurz VARCHAR(50)) CHARACTER SET utf8mb4;

CREATE DATABASE IF NOT EXISTS allcanpaint CHARACTER SET utf8mb4;
USE allcanpaint;
DROP TABLE IF EXISTS SYRERIA_WMS_FangAnHZ, SYRERIA_WMS_FangAnControl, SYRERIA_WMS_FangAnMX, fldlist;
CREATE TABLE SYRERIA_WMS_FangAnHZ (
  FangAnID VARCHAR(50) PRIMARY KEY, PaperName VARCHAR(50) NOT NULL, PaperWidth INT, PaperHeight INT,
  IsRotate BOOLEAN NOT NULL DEFAULT FALSE, GroupKey VARCHAR(50) NOT NULL DEFAULT '');
CREATE TABLE SYRERIA_WMS_FangAnControl (
  FangAnID VARCHAR(50), BaseControlID VARCHAR(50), ControlType VARCHAR(20), TabIndex INT, LocalDock VARCHAR(20),
  BandPrint BOOLEAN NOT NULL DEFAULT FALSE, sqlstr TEXT, w INT, h INT);
CREATE TABLE SYRERIA_WMS_FangAnMX (
  FangAnID VARCHAR(50), BaseControlID VARCHAR(50), Txt VARCHAR(100), x INT, y INT, w INT, h INT,
  fontfamily VARCHAR(50), fontsize FLOAT, Bold BOOLEAN NOT NULL DEFAULT FALSE, IsRotate BOOLEAN NOT NULL DEFAULT FALSE,
  BorderStyle VARCHAR(20) NOT NULL DEFAULT '');
CREATE TABLE fldlist (fdname VARCHAR(50), chnname VARCHAR(50));
