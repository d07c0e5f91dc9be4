-- Test data of 001 CalvaRia (reloaded by the tests before each job). Zones A/B (AblePick labels on gateway 1),
-- C (FenveDex types 8/9), review-station labels FHT01/FHT02; orders J001 (3 lines, zones A+B), J002 (tms 3, 2 lines), J003 (zone A).
CREATE DATABASE IF NOT EXISTS calvaria_label CHARACTER SET utf8mb4;
USE calvaria_label;
DELETE FROM LempFenZuTable; DELETE FROM LempContectTable; DELETE FROM RfidBindHumanTable;
DELETE FROM JianHuoLanZiHao; DELETE FROM BiaoQianHcHz; DELETE FROM BiaoQianHcMx;
INSERT INTO LempFenZuTable VALUES ('A',1),('B',2),('C',3);
INSERT INTO LempContectTable (Id,FenZu,Jwh,GatewayID,NodeAddr,LempType,XiangDao,ThirdAddr,Color,Hang,Lie,`Interval`) VALUES
 (1,'A','A-01',1,'1',4,'1',0,1,'1','1',0),(2,'A','A-02',1,'2',0,'1',0,2,'1','2',0),(3,'A','A-03',1,'3',5,'2',0,3,'2','1',0),
 (4,'A','A-04',1,'4',6,'2',0,1,'2','2',0),(5,'A','ODA',1,'5',1,'',0,1,'',' ',0),(6,'A','LZA',1,'6',2,'',0,1,'','',0),
 (7,'A','XA1',1,'7',3,'1',0,1,'','',0),(8,'A','XA2',1,'8',7,'2',1,1,'','',0),
 (9,'B','B-01',1,'9',4,'1',0,1,'1','1',0),(10,'B','ODB',1,'10',1,'',0,1,'','',0),
 (11,'C','C-01',1,'13',8,'1',0,1,'1','1',0),(12,'C','XC1',1,'14',9,'1',0,1,'','',0),
 (13,'A','FHT01',1,'11',4,'',0,1,'','',0),(14,'B','FHT02',1,'12',4,'',0,1,'','',0);
INSERT INTO RfidBindHumanTable VALUES ('UID001','张三');
CREATE DATABASE IF NOT EXISTS calvaria_task CHARACTER SET utf8mb4;
USE calvaria_task;
DELETE FROM dzbq_hz; DELETE FROM dzbq_mx; DELETE FROM caldetia_wms_jhlzh;
INSERT INTO dzbq_hz (ID,Job_No,rwbs,fhtbh,bgyrq,jhwctime,jkbs,tms,up_bj) VALUES
 (1,'J001','R001','1-5','2026-12-01','',0,3,'0'),(2,'J002','R002','1-6','2026-12-01','',0,3,'0'),
 (3,'J003','R003','2-1','2026-12-01','',0,1,'0');
INSERT INTO dzbq_mx (ID,Job_No,jwh,shl,sjshl,spid,lzh,pihao,spmch,jkbs) VALUES
 (1,'J001','A-01',5,0,'S1','L001','P20261201','药品一',0),(2,'J001','A-03',12,0,'S2','L001','P20261201','药品二',0),
 (3,'J001','B-01',3,0,'S3','L001','P20261201','药品三',0),
 (4,'J002','A-02',2,0,'S4','L002','P20261201','药品四',0),(5,'J002','A-04',1,0,'S5','L002','P20261201','药品五',0),
 (6,'J003','A-02',4,0,'S6','L003','P20261201','药品六',0);
