-- 003 AllCanPaint test data: print plans T1-T5 and their business rows (load after 003_AllCanPaint/sql).
CREATE DATABASE IF NOT EXISTS allcanpaint CHARACTER SET utf8mb4;
USE allcanpaint;
DELETE FROM dbo.gsetup;
INSERT INTO dbo.gsetup VALUES ('a3', '仓储管理系统', '打印方案引用dll', 'dll');
DROP TABLE IF EXISTS t_order, t_order_line;
CREATE TABLE t_order (djbh VARCHAR(20), kehu VARCHAR(50), beizhu VARCHAR(50));
CREATE TABLE t_order_line (djbh VARCHAR(20), grp VARCHAR(10), spbh VARCHAR(20), spmch VARCHAR(50), sl INT);
INSERT INTO t_order VALUES ('D001', '华东客户', '页脚备注'), ('坏码', '坏码客户', '');
INSERT INTO t_order_line SELECT 'D001', '', CONCAT('SP', LPAD(seq, 3, '0')), CONCAT('商品', seq), seq FROM seq_1_to_40;
INSERT INTO t_order_line SELECT 'D002', IF(seq < 4, 'A', 'B'), CONCAT('SP', LPAD(seq, 3, '0')), CONCAT('商品', seq), seq FROM seq_1_to_5;
INSERT INTO t_order_line SELECT 'D003', '', CONCAT('HD', seq), CONCAT('货品', seq), seq FROM seq_1_to_6;
DELETE FROM fldlist;
INSERT INTO fldlist VALUES ('spbh', '商品编号'), ('spmch', '商品名称'), ('sl', '数量');
DELETE FROM SYRERIA_WMS_FangAnHZ;
INSERT INTO SYRERIA_WMS_FangAnHZ VALUES ('T1', 'A4', 827, 1169, FALSE, ''), ('T2', 'A4', 827, 1169, FALSE, 'grp'),
  ('T3', 'A4', 827, 1169, FALSE, ''), ('T4', 'A5', 583, 827, FALSE, ''),
  ('T5', 'A4', 827, 1169, FALSE, '');
DELETE FROM SYRERIA_WMS_FangAnControl;
INSERT INTO SYRERIA_WMS_FangAnControl VALUES
  ('T1', 'C1', 'XiaoPiao', 0, 'Top', FALSE, 'select djbh, kehu, djbh as tmyuewm_djbh, '''' as hj$sl from t_order where djbh=@djbh', 827, 200),
  ('T1', 'C2', 'BiaoGe', 1, '', TRUE, 'select spbh, spmch, sl from t_order_line where djbh=@djbh order by spbh', 827, 60),
  ('T1', 'C3', 'XiaoPiao', 2, 'Bottom', FALSE, 'select beizhu from t_order where djbh=@djbh', 827, 50),
  ('T2', 'C1', 'BiaoGe', 0, NULL, FALSE, 'select grp, spbh, sl from t_order_line where djbh=@djbh order by grp, spbh', 827, 60),
  ('T3', 'C1', 'HDBiaoGe', 0, NULL, FALSE, 'select spbh, spmch, spbh as tmyuewm_spbh from t_order_line where djbh=@djbh order by spbh', 827, 200),
  ('T4', 'C1', 'XiaoPiao', 0, 'Top', FALSE, 'select spbh, spmch from t_order_line where djbh=@djbh order by spbh', 583, 100),
  ('T5', 'C1', 'BiaoGe', 0, NULL, FALSE, 'select spbh, sl from t_order_line where djbh=@djbh order by spbh', 827, 60),
  ('T5', 'C2', 'BiaoGe', 1, NULL, FALSE, 'select grp, sum(sl) as sl from t_order_line where djbh=@djbh group by grp order by grp', 827, 60);
DELETE FROM SYRERIA_WMS_FangAnMX;
INSERT INTO SYRERIA_WMS_FangAnMX VALUES
  ('T1', 'C1', 'djbh', 20, 20, 200, 30, '宋体', 12, TRUE, FALSE, ''),
  ('T1', 'C1', 'kehu', 240, 20, 300, 30, '宋体', 12, FALSE, FALSE, ''),
  ('T1', 'C1', 'yema', 600, 20, 200, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T1', 'C1', 'tmyuewm_djbh', 20, 60, 300, 80, '宋体', 9, FALSE, FALSE, ''),
  ('T1', 'C1', 'hj$sl', 600, 100, 200, 30, '宋体', 10, FALSE, FALSE, 'FixedSingle'),
  ('T1', 'C1', 'line0123456789abcdef0123456789abcdef', 20, 170, 780, 3, '宋体', 9, FALSE, FALSE, ''),
  ('T1', 'C2', 'spbh', 20, 15, 150, 30, '宋体', 10, FALSE, FALSE, 'FixedSingle'),
  ('T1', 'C2', 'spmch', 170, 15, 300, 30, '宋体', 10, FALSE, FALSE, 'FixedSingle'),
  ('T1', 'C2', 'sl', 470, 15, 100, 30, '宋体', 10, FALSE, FALSE, 'FixedSingle'),
  ('T1', 'C3', 'beizhu', 20, 10, 400, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T2', 'C1', 'grp', 20, 15, 100, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T2', 'C1', 'spbh', 120, 15, 150, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T2', 'C1', 'sl', 270, 15, 100, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T3', 'C1', 'spbh', 20, 20, 200, 30, '宋体', 12, FALSE, FALSE, 'FixedSingle'),
  ('T3', 'C1', 'spmch', 240, 20, 300, 30, '宋体', 12, FALSE, FALSE, ''),
  ('T3', 'C1', 'tmyuewm_spbh', 600, 20, 80, 160, '宋体', 9, FALSE, TRUE, ''),
  ('T3', 'C1', 'line0123456789abcdef0123456789abcdee', 20, 190, 780, 2, '宋体', 9, FALSE, FALSE, ''),
  ('T4', 'C1', 'spbh', 20, 20, 200, 30, '宋体', 12, FALSE, FALSE, ''),
  ('T4', 'C1', 'spmch', 240, 20, 300, 30, '宋体', 12, FALSE, FALSE, ''),
  ('T5', 'C1', 'spbh', 20, 15, 150, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T5', 'C1', 'sl', 170, 15, 100, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T5', 'C2', 'grp', 20, 15, 150, 30, '宋体', 10, FALSE, FALSE, ''),
  ('T5', 'C2', 'sl', 170, 15, 100, 30, '宋体', 10, FALSE, FALSE, '');
