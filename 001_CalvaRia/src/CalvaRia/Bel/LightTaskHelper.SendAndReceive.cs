/*
 * Moves label light traffic between the job data and two label drivers, LED and hsLed, through a
 * set of queues. tiLiangDeng_Tick drains LiangDengDataQueue and sends light or off requests to the
 * driver call that matches the label's type. tiReciveMsg_Tick reads one incoming message per call
 * and puts it on MieDengDataQueue. tiChuLiJieGuo_Tick drains that queue and turns each message
 * into a fault tip, a relight through ReLightLemp, a return-label event or a closed job row, and
 * it may queue new requests on LiangDengDataQueue. The per-label State in GateLemp and the
 * per-label DengWaitingDataQueue link the two loops: a lit label gets no new request until a
 * confirmation clears its State and releases one parked request.
 */
using System;
using DataBaseConnectionString;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalvaRia.Model;
using Newtonsoft.Json;
using System.Threading;
using SqlSugar;
using RegServerControl;
namespace CalvaRia.Bel
{
    public partial class LightTaskHelper
    {
        #region 灭灯数据处理相关队列
        #endregion

        #region 亮灯数据处理相关队列
        #endregion


        /// <summary>
        /// 驱动-点亮数据队列
        /// </summary>
        private void tiLiangDeng_Tick()
        {
            // Runs until tokenTotall is cancelled. When the queue is empty it goes straight back
            // to TryDequeue without waiting.
            while (!tokenTotall.IsCancellationRequested)
            {
                try
                {
                    if (LiangDengDataQueue.TryDequeue(out LempLiangData data) && data != null)
                    {
                        // delayNote is added to the closing tip only when the request was parked,
                        // so the log shows that the light is waiting.
                        string delayNote = "";
                        try
                        {
                            // Labels are keyed by the gateway ID followed by the node address as
                            // one string, e.g. gateway 3 and node 15 give "315". The same key is
                            // used for GateLemp, DengWaitingDataQueue and
                            // LightDataRecord.GateLempData.
                            var lempInfo = GateLemp[data.GatewayID + data.NodeAddr.ToString()];
                            int lempType = lempInfo.LempType;
                            
                            if (IsPickLemp(lempType))
                            {
                                // When Last_FM is 1, buzzer requests skip State tracking and go
                                // straight to AB_AHA_DspStr. With any other Last_FM they fall into
                                // the State logic below like an ordinary label.
                                if (data.IsFmq && Last_FM == 1)
                                {
                                    if (FrmMain.isShowMx == 1) SetJPSTips($"即将{(data.Interval == -3 ? "熄灭" : "点亮")}蜂鸣器：{data.GatewayID}-{data.NodeAddr}");
                                    LED.AB_AHA_DspStr(data.GatewayID, data.NodeAddr, data.DdxsqStr, data.IsFmq, (short)data.FmqState, (byte)lempInfo.Color.Value, data.Interval);
                                }
                                else
                                {
                                    // An Interval of -3 is the off request. An off request for a
                                    // label whose State is already 0 is dropped, and the continue
                                    // also skips the closing Information tip.
                                    if (GateLemp[data.GatewayID.ToString() + data.NodeAddr.ToString()].State == 0 && data.Interval == -3)
                                    {
                                        continue;
                                    }
                                    else if (GateLemp[data.GatewayID.ToString() + data.NodeAddr.ToString()].State == 1 && data.Interval != -3)
                                    {
                                        // A light request for a label that is still lit (State 1)
                                        // is not sent. It is parked in a per-label queue, and
                                        // tiChuLiJieGuo_Tick puts one parked request back on
                                        // LiangDengDataQueue each time that label is confirmed, so
                                        // a label shows one pick at a time.
                                        if (!DengWaitingDataQueue.ContainsKey(data.GatewayID.ToString() + data.NodeAddr.ToString()))
                                        {
                                            DengWaitingDataQueue.TryAdd(data.GatewayID.ToString() + data.NodeAddr.ToString(), new ConcurrentQueue<LempLiangData>());
                                        }
                                        DengWaitingDataQueue[data.GatewayID.ToString() + data.NodeAddr.ToString()].Enqueue(data);
                                        delayNote = "--延迟点亮";
                                    }
                                    else
                                    {
                                        if (FrmMain.isShowMx == 1) SetJPSTips($"即将{(data.Interval == -3 ? "熄灭" : "点亮")}标签：{data.GatewayID}-{data.NodeAddr}");
                                        // State records what was last sent: 0 after an off request
                                        // and 1 after any other Interval. The two checks above
                                        // depend on it.
                                        GateLemp[data.GatewayID.ToString() + data.NodeAddr.ToString()].State = data.Interval == -3 ? 0 : 1;
                                        // Each lempType number selects a driver call. A type
                                        // outside 0, 4, 5, 6 and 8 has its State set but gets no
                                        // command.
                                        if (lempType == 0) LED.Tag_ShowData_Two(data.GatewayID, data.NodeAddr, data.CaseUnit, data.PieceUnit, data.Dot, data.Interval, (byte)lempInfo.Color.Value);
                                        if (lempType == 4 || lempType == 6) LED.Tag_ShowData_One(data.GatewayID, data.NodeAddr, data.CaseUnit, data.PieceUnit, data.Ldbs, data.Interval, (byte)lempInfo.Color.Value, data.Dot);
                                        if (lempType == 5) LED.Tag_ShowData_Three(data.GatewayID, data.NodeAddr, data.CaseUnit, data.PieceUnit, data.Dot, data.Interval, (byte)lempInfo.Color.Value);
                                        if (lempType == 8)
                                        {
                                            string lg = "";
                                            // For type 8 with Ldbs "F", the text is CaseUnit and
                                            // PieceUnit joined by a hyphen, followed by seven
                                            // empty comma-separated fields. For example, CaseUnit
                                            // "05" and PieceUnit 3 give "05-3,,,,,,,".
                                            if (data.Ldbs == "F") lg = $"{data.CaseUnit}-{data.PieceUnit},,,,,,,";
                                            else
                                            {
                                                int id = data.ID;
                                                // In every other case the text comes from the
                                                // group's job detail whose ID equals data.ID. If no
                                                // detail matches, lg stays empty and ShowData_One is
                                                // still called with it.
                                                var jobMx = OnlyOne.Intence.JPSFactory[lempInfo.FenZu].Details.Where(d => d.ID == id).FirstOrDefault();
                                                if (jobMx != null)
                                                {
                                                    lg = $"{jobMx.jwh},{jobMx.spmch},{jobMx.Shpgg},{jobMx.shengccj},{jobMx.pihao},{data.PieceUnit},{jobMx.dw},";
                                                }
                                            }
                                            hsLed.ShowData_One(data.GatewayID, data.NodeAddr, data.Ldbs, data.Interval, lg);
                                        }
                                    }
                                }
                            }
                            else if (IsLangDeng(lempType))
                            {
                                if (FrmMain.isShowMx == 1) SetJPSTips($"即将{(data.Interval == -3 ? "熄灭" : "点亮")}廊灯：{data.GatewayID}-{data.NodeAddr}");
                                // Aisle lamps of types 3, 7 and 9 each have their own call. Type 7
                                // reads the output number from DdxsqStr, so a non-numeric DdxsqStr
                                // makes int.Parse throw into the inner catch.
                                if (lempType == 3)
                                    LED.AB_LB_DspNum(data.GatewayID, data.NodeAddr, data.PieceUnit, data.Ldbs, data.Interval, (byte)lempInfo.Color.Value);
                                else if (lempType == 7)
                                    LED.AB_DIO_SetDO(data.GatewayID, data.NodeAddr, int.Parse(data.DdxsqStr), data.Interval);
                                else if (lempType == 9)
                                {
                                    if (FrmMain.isShowMx == 1) SetJPSTips($"即将{(data.Interval == -3 ? "熄灭" : "点亮")}瀚示廊灯：{data.GatewayID}-{data.NodeAddr}");
                                    hsLed.ShowLangDeng(data.GatewayID, data.NodeAddr, data.Interval);
                                }
                            }
                            else
                            {
                                // Any other type is driven as an order display, or as a buzzer
                                // when IsFmq is set.
                                if (FrmMain.isShowMx == 1) SetJPSTips($"即将{(data.Interval == -3 ? "熄灭" : "点亮")}{(!data.IsFmq ? "订单显示器" : "蜂鸣器")}：{data.GatewayID}-{data.NodeAddr}");
                                LED.AB_AHA_DspStr(data.GatewayID, data.NodeAddr, data.DdxsqStr, data.IsFmq, (short)data.FmqState, (byte)lempInfo.Color.Value, data.Interval);
                            }
                            if (FrmMain.isShowMx == 1) SetJPSTips($"{data.Information}{delayNote}");
                        }
                        catch (Exception ex)
                        {
                            // An error on one item is logged here, and the loop goes on with the
                            // next item.
                            SetJPSTips("点亮队列中的标签时发生异常" + ex.Message + ex.StackTrace);
                        }
                    }
                }
                catch (Exception e)
                {
                    SetJPSTips($"从标签队列取数据发生异常：{e.Message}");
                }
            }
        }

        /// <summary>
        /// Reads at most one incoming message per call and hands it to MieDengDataQueue for
        /// tiChuLiJieGuo_Tick. It does not act on the label itself.
        /// </summary>
        private void tiReciveMsg_Tick(object obj)
        {
            #region 数据接收互斥
            // Exchange sets the flag to 1 and returns its old value, so a callback that overlaps a
            // running one returns at once instead of waiting. This return sits before the try, so
            // the overlapping call never reaches the finally and cannot clear the flag held by the
            // running call.
            if (Interlocked.Exchange(ref reciveLock, 1) == 1) return;
            #endregion
            try
            {
            int GatewayID = 0;
            int NodeAddr = 0;
            string Data = "";
            string UID = "";
            string xhlx = "";
            int r_val = 0;
            // GlobalSetting.cj selects the driver: LED for EBqCj.ShangShang and hsLed for any
            // other value. Both fill the same ref variables.
            if (GlobalSetting.cj == EBqCj.ShangShang)
                r_val = LED.NewRcvMsg(ref GatewayID, ref NodeAddr, ref Data, ref UID, ref xhlx);
            else r_val = hsLed.NewRcvMsg(ref GatewayID, ref NodeAddr, ref Data, ref UID, ref xhlx);

            // A return of 0 means nothing was read. The tip calls a positive value label data and
            // any other non-zero value an error, but both go through the same dispatch.
            if (r_val != 0)
            {
                // The negated class holds '(', the range 0x21 to 0x7E and ')'. It therefore
                // removes every character outside printable ASCII, including spaces and control
                // characters. The parentheses add nothing, because they already lie in that range.
                Data = System.Text.RegularExpressions.Regex.Replace(Data, "[^(\x21-\x7E)]", "");
                SetJPSTips($"接收到{(r_val > 0 ? "标签" : "错误")}信息：NodeAddr = {NodeAddr},  GatewayID = {GatewayID},Data = {Data},UID={UID},cmdType={xhlx}");
                // "right" passes the label's data on as the result. Each of the other listed
                // command types is passed on with the type name itself as Data, and
                // tiChuLiJieGuo_Tick matches that name without regard to case. "td" is only
                // logged.
                if (xhlx == "right")
                {
                    MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = Data, GatewayID = GatewayID, UID = UID });
                }
                else if(xhlx== "kj") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "cs") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "wzx") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "gs") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "kp") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "fm") MieDengDataQueue.Enqueue(new LempMieData { NodeAddr = NodeAddr, Data = xhlx, GatewayID = GatewayID, UID = UID });
                else if (xhlx == "td") SetErrTips($"标签{GatewayID}-{NodeAddr}：成功接通电源");
                else
                {
                    SetJPSTips($"未识别的cmdType：{xhlx},无需触发相应的功能，请联系开发人员");
                }
            }
            }
            catch (Exception ex)
            {
                SetJPSTips("接收标签信息发生异常：" + ex.Message);
            }
            finally
            {
            #region 确保执行完毕后释放接收锁
            // Clears the flag so the next timer callback can read, also after a failed read.
            Interlocked.Exchange(ref reciveLock, 0);
            #endregion
            }
        }

        /// <summary>
        /// 收到不符合流程的信号，重新进行点亮
        /// </summary>
        private void ReLightLemp(string data, int gatewayID, int nodeAddr, string UID)
        {
            try
            {
                data = data.Trim();
                // The data is trimmed first. Substring(0, 1) throws on an empty string, so empty
                // data ends in the catch below.
                var prefix = data.Substring(0, 1);
                var caseNum = "";
                var pieceNum = 0;

                // The first character decides how the rest is split. For example, "C0512" gives
                // caseNum "05" and pieceNum 12, "P07" gives caseNum "07", and "W9" gives pieceNum
                // 9. A failed TryParse leaves pieceNum at 0.
                switch (prefix)
                {
                    case "P": caseNum = data.Substring(1); break;
                    case "C":
                        caseNum = data.Substring(1, 2);
                        int.TryParse(data.Substring(3), out pieceNum);
                        break;
                    case "H":
                        caseNum = data.Substring(1, 2);
                        break;
                    // For F, the character at index 3 belongs to neither part.
                    case "F":
                        caseNum = data.Substring(1, 2);
                        int.TryParse(data.Substring(4), out pieceNum);
                        break;
                    // "M" is what tiChuLiJieGuo_Tick stores after a confirmation, so a label that
                    // was already confirmed is not lit again.
                    case "M": return;
                    case "W":
                        int.TryParse(data.Substring(1), out pieceNum);
                        break;
                    case "N":
                        int.TryParse(data.Substring(1), out pieceNum);
                        break;
                    // With no known prefix, the whole string is read as the piece count, and its
                    // first character is still sent as Ldbs.
                    default:
                        int.TryParse(data, out pieceNum);
                        break;
                }
                if (!GateLemp.ContainsKey(gatewayID.ToString() + nodeAddr.ToString()))
                {
                    SetJPSTips($"ReLightLemp标签G={gatewayID}，N={nodeAddr}未记录标签状态。请重启程序");
                    return;
                }
                // State is reset to 0 before queuing. Without this, tiLiangDeng_Tick would see the
                // label as still lit and would park the request instead of sending it.
                GateLemp[gatewayID.ToString() + nodeAddr.ToString()].State = 0;
                LiangDengDataQueue.Enqueue(new LempLiangData
                {
                    GatewayID = gatewayID,
                    NodeAddr = nodeAddr,
                    CaseUnit = caseNum,
                    PieceUnit = pieceNum,
                    Ldbs = prefix,
                    Interval = 0,
                    DdxsqStr = "",
                    Information = $"检测到不符合流程的信号：{UID}=G:{gatewayID}N:{nodeAddr}重新亮灯,data={data}"
                });
            }
            catch (Exception ex)
            {
                SetJPSTips("检测到不符合流程的信号，重新亮灯发生异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Handles each received item through a fixed order of checks: scanner labels, fault and
        /// status command types, return labels, and then ordinary confirmations. Confirmations free
        /// the label, relight from the stored record when needed, and close a job row. The first
        /// branch that matches ends the item with continue.
        /// </summary>
        private void tiChuLiJieGuo_Tick()
        {
            while (!tokenTotall.IsCancellationRequested)
            {
                // Like the lighting loop, this loop spins on TryDequeue without waiting while the
                // queue is empty.
                if (!MieDengDataQueue.TryDequeue(out LempMieData lemp) || lemp == null) { continue; }
                try
                {
                    // lempList stores NodeAddr as a string, so the integer address is compared as
                    // text. An item from an unknown label is dropped without a tip.
                    var curLemp = lempList.FirstOrDefault(d => lemp.GatewayID == d.GatewayID && lemp.NodeAddr.ToString() == d.NodeAddr);
                    if (curLemp == null) { continue; }
                    var xiangdao = curLemp.XiangDao;
                    var ltype = curLemp.LempType;
                    var fenzu = curLemp.FenZu;
                    // Type 2 labels are checked before any command type. Anything they send that
                    // is not blank goes to SaoLanZiQueue as a basket number, together with the
                    // label's group.
                    if (ltype == 2)
                    {
                        if (string.IsNullOrWhiteSpace(lemp.Data)) continue;
                        SaoLanZiQueue.Enqueue(new LanZiData() { Lzh = lemp.Data, FenZu = fenzu });
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "kj")
                    {
                        // Key-stuck, timeout and not-executed reports are handled the same way.
                        // Each is logged, and when order displays are in use the label's Jwh is
                        // sent to every order display of its group. The label itself is left as it
                        // is.
                        SetErrTips($"检测到异常标签:分组-{fenzu}，GatewayID-{lemp.GatewayID}，NodeAddr-{lemp.NodeAddr}，货位-{curLemp.Jwh}发生卡键异常");
                        if (hasOrderShine)
                        {
                            foreach (var o in FenOrderShine[fenzu])
                            {
                                LiangDengDataQueue.Enqueue(new LempLiangData
                                {
                                    GatewayID = o.GatewayID,
                                    NodeAddr = int.Parse(o.NodeAddr),
                                    IsFmq = false,
                                    PieceUnit = 0,
                                    Ldbs = "0",
                                    Interval = 0,
                                    DdxsqStr = curLemp.Jwh,
                                    Information = $"检测到卡键信息，发送订单显示器卡键架位号"
                                });
                            }
                        }
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "cs")
                    {
                        SetErrTips($"检测到异常标签:分组-{fenzu}，GatewayID-{lemp.GatewayID}，NodeAddr-{lemp.NodeAddr}，货位-{curLemp.Jwh}信号超时，有可能是电源松动");

                        if (hasOrderShine)
                        {
                            foreach (var o in FenOrderShine[fenzu])
                            {
                                LiangDengDataQueue.Enqueue(new LempLiangData
                                {
                                    GatewayID = o.GatewayID,
                                    NodeAddr = int.Parse(o.NodeAddr),
                                    IsFmq = false,
                                    PieceUnit = 0,
                                    Ldbs = "0",
                                    Interval = 0,
                                    DdxsqStr = curLemp.Jwh,
                                    Information = $"检测到信号超时，发送订单显示器卡键架位号"
                                });
                            }
                        }
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "wzx")
                    {
                        SetErrTips($"检测到异常标签:分组-{fenzu}，GatewayID-{lemp.GatewayID}，NodeAddr-{lemp.NodeAddr}，货位-{curLemp.Jwh}命令未执行");

                        if (hasOrderShine)
                        {
                            foreach (var o in FenOrderShine[fenzu])
                            {
                                LiangDengDataQueue.Enqueue(new LempLiangData
                                {
                                    GatewayID = o.GatewayID,
                                    NodeAddr = int.Parse(o.NodeAddr),
                                    IsFmq = false,
                                    PieceUnit = 0,
                                    Ldbs = "0",
                                    Interval = 0,
                                    DdxsqStr = curLemp.Jwh,
                                    Information = $"检测到命令未执行，发送订单显示器卡键架位号"
                                });
                            }
                        }
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "gs")
                    {
                        // A "gs" report queues State 1 on FhLzQueue. A confirmation from a return
                        // label, handled below, queues State 0.
                        FhLzQueue.Enqueue(new LempContectData { GatewayID = curLemp.GatewayID, NodeAddr = curLemp.NodeAddr, State = 1, FenZu = curLemp.FenZu, Jwh = curLemp.Jwh });
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "kp")
                    {
                        SetErrTips($"标签{lemp.GatewayID}-{lemp.NodeAddr}：接收到空拍信号");
                        // A "kp" from an order display (type 1) restarts the group's job through
                        // RestartJPS when RwcsKjfs is 1 and order displays are in use. In every
                        // other case the label is lit again from its stored record.
                        if (RwcsKjfs == 1 && hasOrderShine && ltype == 1)
                        {
                            RestartJPS(curLemp.FenZu);
                        }
                        else
                        {
                            var data = LightDataRecord.GateLempData[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].Data;
                            ReLightLemp(data, lemp.GatewayID, lemp.NodeAddr, lemp.UID);
                        }
                        continue;
                    }
                    else if (FHTLempList.ContainsKey(lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()))
                    {
                        // Freed like any confirmed label, releasing one parked light.
                        GateLemp[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].State = 0;
                        if (DengWaitingDataQueue.TryGetValue(lemp.GatewayID.ToString() + lemp.NodeAddr.ToString(), out var waiting) && waiting.TryDequeue(out LempLiangData parked)) LiangDengDataQueue.Enqueue(parked);
                        FhLzQueue.Enqueue(new LempContectData { GatewayID = curLemp.GatewayID, NodeAddr = curLemp.NodeAddr, State = 0, FenZu = curLemp.FenZu, Jwh = curLemp.Jwh });
                        continue;
                    }
                    else if (!OnlyOne.Intence.JPSFactory.ContainsKey(fenzu))
                    {
                        SetJPSTips("处理接收数据发生异常:分组“" + fenzu + "”不存在当前任务列表中");
                        continue;
                    }
                    else if (lemp.Data.ToLower() == "fm")
                    {
                        SetJPSTips($"分组{fenzu}-标签G={lemp.GatewayID}，N={lemp.NodeAddr}接收到繁忙信号，进行重新点亮标签");
                        var data = LightDataRecord.GateLempData[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].Data;
                        ReLightLemp(data, lemp.GatewayID, lemp.NodeAddr, lemp.UID);
                        continue;
                    }
                    else if (string.IsNullOrWhiteSpace(lemp.Data) || lemp.Data.ToLower() == "0")
                    {
                        // Blank data or "0" counts as no result, so the label is lit again with
                        // its stored data.
                        var data = LightDataRecord.GateLempData[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].Data;
                        ReLightLemp(data, lemp.GatewayID, lemp.NodeAddr, lemp.UID);
                        continue;
                    }
                    // When RFID_On is 1, a UID that is not in DzyNameList rejects the confirmation
                    // and relights the label. An empty UID is accepted.
                    if (RFID_On == 1)
                    {
                        if (!string.IsNullOrWhiteSpace(lemp.UID))
                        {
                            if (!DzyNameList.ContainsKey(lemp.UID))
                            {
                                SetJPSTips($"未记录的UID：{lemp.UID},无法识别对应的职员");
                                var data = LightDataRecord.GateLempData[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].Data;
                                ReLightLemp(data, lemp.GatewayID, lemp.NodeAddr, lemp.UID);
                                continue;
                            }
                        }
                    }
                    if (!GateLemp.ContainsKey(lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()))
                    {
                        SetJPSTips($"分组{fenzu}-标签G={lemp.GatewayID}，N={lemp.NodeAddr}未记录标签状态。请重启程序");
                        continue;
                    }
                    // State is cleared before the record check below, so a label without stored
                    // data is still marked off.
                    GateLemp[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].State = 0;

                    if (!LightDataRecord.GateLempData.ContainsKey(lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()))
                    {
                        SetJPSTips($"分组{fenzu}-标签G={lemp.GatewayID}，N={lemp.NodeAddr}未记录标签数据。请重启程序");
                        continue;
                    }
                    // Setting the record to "M" makes any later ReLightLemp for this label return
                    // without lighting it.
                    LightDataRecord.GateLempData[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].Data = "M";
                    // When an order display is pressed off while its group still has open rows, it
                    // is lit again with the job's rwbs. This is skipped when FhtShowBs is not 0.
                    if (hasOrderShine && ltype == 1 && FhtShowBs == 0)
                    {
                        if (OnlyOne.Intence.JPSFactory[fenzu].MxCount != 0)
                        {
                            LiangDengDataQueue.Enqueue(new LempLiangData
                            {
                                GatewayID = lemp.GatewayID,
                                NodeAddr = lemp.NodeAddr,
                                CaseUnit = "",
                                PieceUnit = 0,
                                Ldbs = "O",
                                Interval = 0,
                                DdxsqStr = OnlyOne.Intence.JPSFactory[fenzu].rwbs,
                                Information = $"订单未完成时拍灭了订单显示器，则继续点亮{fenzu}=G:{lemp.GatewayID}N:{lemp.NodeAddr}"
                            });
                        }
                    }
                    // Releases at most one parked request, matching the parking step in
                    // tiLiangDeng_Tick.
                    if (DengWaitingDataQueue.ContainsKey(lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()))
                    {
                        DengWaitingDataQueue[lemp.GatewayID.ToString() + lemp.NodeAddr.ToString()].TryDequeue(out LempLiangData data);
                        if (data != null) LiangDengDataQueue.Enqueue(data);
                    }
                    var isOver = true;
                    var result = lemp.Data;
                    var quantity = "";
                    // Results starting with H, P or W mean the pick is not finished, and the row
                    // stays open. Any other prefix counts as finished.
                    if (result.StartsWith("H") || result.StartsWith("P") || result.StartsWith("W"))
                        isOver = false;
                    // The quantity is the text after the prefix, and for C two more characters are
                    // skipped. For example, "C0512" gives "12" and "N7" gives "7".
                    if (result.StartsWith("C"))
                    {
                        quantity = result.Substring(3);
                    }
                    else
                    {
                        quantity = result.Substring(1);
                    }
                    if (FrmMain.isShowMx == 1) SetJPSTips($"分组" + fenzu + "=>" + lemp.GatewayID.ToString() + "-" + lemp.NodeAddr.ToString() + (isOver ? "任务已完成" : "任务未完成，等待下一次拍灯"));
                    // F and O results never close a row. "O" is also the Ldbs value sent to order
                    // displays above.
                    if (isOver && !result.StartsWith("F") && !result.StartsWith("O"))
                    {
                        // Only rows with jkbs 1 or 4 are candidates, taken in jwh order. The first
                        // open row on this label is closed with jkbs 2, and the break means one
                        // confirmation closes at most one row.
                        foreach (var item in OnlyOne.Intence.JPSFactory[fenzu].Details.Where(d => (d.jkbs == 1 || d.jkbs == 4)).OrderBy(d => d.jwh))
                        {
                            if (item.Lemp.GatewayID == lemp.GatewayID && item.Lemp.NodeAddr == lemp.NodeAddr.ToString() && !item.State)
                            {
                                if (OnlyOne.Intence.JPSFactory[fenzu].MxCount != 0)
                                {
                                    item.jkbs = 2;
                                    if (int.TryParse(quantity, out int sjshl))
                                        item.sjshl = sjshl;
                                    else SetJPSTips($"回写实际拣货数量发生异常，结果是非数字型：lemp.Data-{lemp.Data},data-{quantity}");
                                    item.jhwctime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    item.State = true;
                                    if (!string.IsNullOrWhiteSpace(lemp.UID) && RFID_On == 1) item.PickupName = DzyNameList[lemp.UID];
                                    // MxCount counts open rows in the group. The check above
                                    // keeps it from going below 0.
                                    OnlyOne.Intence.JPSFactory[fenzu].MxCount = OnlyOne.Intence.JPSFactory[fenzu].MxCount - 1;
                                    var copy = TransClass<JobMx, JobMx>.Trans(item);
                                    backDataQueue.Enqueue(copy);
                                    break;
                                }

                            }
                        }
                    }
                    if (IsPickLemp(ltype))
                    {
                        // An aisle counts as finished when every row of this group on that aisle
                        // has State true. All also returns true when no row matches.
                        bool isXiangDaoOver = OnlyOne.Intence.JPSFactory[fenzu].Details.Where(d => d.Lemp.XiangDao == xiangdao && d.Lemp.FenZu == fenzu).All(d => d.State);
                        if (hasLangDeng && isXiangDaoOver && !string.IsNullOrWhiteSpace(xiangdao))
                        {
                            // Aisle lamps are looked up by group, "X" and aisle, e.g. group "A"
                            // and aisle "3" give "AX3". Each lamp then gets an off request
                            // (Interval -3) with its ThirdAddr as DdxsqStr.
                            if (!XiangDaoList.ContainsKey(fenzu + "X" + xiangdao))
                            {
                                SetJPSTips("处理接收数据发生异常:分组" + fenzu + "中不包含巷道" + xiangdao + "的映射");
                            }
                            else
                            {
                                foreach (var q in XiangDaoList[fenzu + "X" + xiangdao])
                                {
                                    LiangDengDataQueue.Enqueue(new LempLiangData
                                    {
                                        GatewayID = q.GatewayID,
                                        NodeAddr = int.Parse(q.NodeAddr),
                                        CaseUnit = "",
                                        PieceUnit = 0,
                                        Ldbs = "M",
                                        Interval = -3,
                                        DdxsqStr = q.ThirdAddr.ToString(),
                                        Information = $"灭巷道灯:{fenzu + "X" + xiangdao}=G:{q.GatewayID}N:{q.NodeAddr}"
                                    });
                                }
                            }
                        }

                        // When the last open row of a group in state 已配货 closes, this label is
                        // stored as the group's last label in LastFenZuLemp and the group moves to
                        // 已拣货. The continue skips the cancel check below.
                        if (OnlyOne.Intence.JPSFactory[fenzu].MxCount == 0 && OnlyOne.Intence.JPSFactory[fenzu].TaskState == EFzTState.已配货)
                        {
                            LastFenZuLemp.AddOrUpdate(fenzu, lemp, (s, c) => lemp);
                            OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.已拣货;
                            continue;
                        }
                    }
                    // A cancelled group that still receives a confirmation is moved on to 已取消已处理
                    // here.
                    if (OnlyOne.Intence.JPSFactory[fenzu].TaskState == EFzTState.已取消)
                    {
                        OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.已取消已处理;
                    }

                }
                catch (Exception ex)
                {
                    // An error on one item is logged, and the loop goes on with the next item.
                    SetJPSTips("处理接收到的灭灯数据时发生异常：" + ex.Message + ex.StackTrace);
                }
            }
        }
    }
}
