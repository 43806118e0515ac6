/*
 * Runs a WebSocket server at the address in App.config and serves one behavior, WebSocket_Base, at
 * the root path. Meanwhile a console loop lets an operator run the seal-message operations against
 * fixed vehicle data. WebSocketSharp creates a WebSocket_Base instance for each session, so its
 * dictionary, task fields and monitor flag belong to one connection. Each incoming text is checked
 * as JSON, deserialized into WebSocket_Ws and dispatched on its Code ("pcsc01" to "pcsc06"). Each
 * code starts a background task that calls a hardware or business class, often polling every 3
 * seconds, and sends JSON results back with Send. OnClose looks up the session's slot key and
 * disposes that slot's task if it has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using CommonLibrary;
using LibDll;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace HardWareSocketHost
{
    class Program
    {
        /// <summary>
        /// log4net is configured from log4net.config in the application base directory and watched
        /// for edits. The server is then started and the console loop below never exits, so the
        /// process runs until it is stopped from outside.
        /// </summary>
        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));

            // These fixed values feed only the console commands; WebSocket requests carry their
            // own VICSInfo instead.
            VICSConnectionInfo vics = new VICSConnectionInfo() 
            {
                VEH_ID = "1231",
                LEAN_NO = "3",
                APPOINT_NO = "202001041135",
                CHASSIS_NO = "wcs",
                STATION = "C",
            };
            SealMessageAndroidBusiness sm = new SealMessageAndroidBusiness();
            // The page connects to the address that App.config names.
            WebSocketServer wssv = new WebSocketServer(System.Configuration.ConfigurationManager.AppSettings["WebSocketUrl"]);
            // The type is registered rather than an instance, so each connecting page gets a fresh
            // WebSocket_Base and its own per-session state.
            wssv.AddWebSocketService<WebSocket_Base>("/");
            wssv.Start();
            while (true)
            {
                string text = Console.ReadLine();
                // Input is compared as the exact line text: "0" sends seal data, "1" reads the
                // returned seals and "2" clears the record; anything else, including an empty
                // line, does nothing.
                switch (text)
                {
                    case "0":
                        {
                            //二、发送封条信息(安卓读取封条信息)
                            LibDll.ReturnInfo returnInfo = sm.GetSendMessageBusiness(vics);
                            // The result is printed as JSON, the same shape a page receives for
                            // pcsc04.
                            Console.WriteLine(JsonConvert.SerializeObject(returnInfo));
                            break;
                        }
                    case "1":
                        {
                            //三、获取封条信息(安卓返回封条信息)
                            var sealData = sm.ReturnRecivedMessage(vics);
                            Console.WriteLine(JsonConvert.SerializeObject(sealData));
                            break;
                        }
                    case "2":
                        {
                            //四、切机清除记录模块
                            sm.CleanMobel(vics);
                            break;
                        }
                    default:
                        break;
                }

            }

        }
    }

    /// <summary>
    /// One instance serves one connection. Every request starts a Task on the thread pool, so
    /// replies arrive asynchronously and several loops of the same session can run at once.
    /// </summary>
    public class WebSocket_Base : WebSocketBehavior
    {
        /// <summary>
        /// Maps a slot key such as "ws01" to this session's ID. Keys are added once on the first
        /// request of each code and are read back in OnClose.
        /// </summary>
        Dictionary<string, string> dicClient = new Dictionary<string, string>();
        /// <summary>
        /// Each field holds the most recent task for its code. A repeated request replaces the
        /// reference, and running loops test whichever task is stored when they check their Status.
        /// </summary>
        Task taskWS01;
        Task taskWS02;
        Task taskWS03;
        Task taskWS05;
        Task taskWS06;
        Task taskWS04;


        /// <summary>
        /// Shared by every pcsc02 loop of this session: one loop handling state "2" sets it, and
        /// the others see it at their next check.
        /// </summary>
        bool taskWS02NeedClose = false;
        protected override void OnOpen()
        {
            Console.WriteLine("Connection Open");
            base.OnOpen();
        }

        /// <summary>
        /// Codes are tested one after another with separate ifs, and each matching branch only
        /// starts a task and returns at once. Invalid JSON, an unknown code or a null Code produce
        /// no reply.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e)
        {

            
            try
            {
                string Data = e.Data;
                // Only the syntax is checked here; text that fails to parse is dropped silently
                // without reaching deserialization.
                ReturnInfo analysis = AnalysisJson(Data);
                if (analysis.IsSuccess)
                {
                    // Missing JSON fields stay null, so a message without Code matches none of the
                    // branches below.
                    WebSocket_Ws request = JsonConvert.DeserializeObject<WebSocket_Ws>(Data);
                    #region  A.	获取读卡器连接状态
                    //A.获取读卡器连接状态
                    if (request.Code == "pcsc01")
                    {
                        // The ContainsKey test keeps Add from throwing when the same code is sent
                        // again on this connection.
                        if (!dicClient.ContainsKey("ws01"))
                        {
                            dicClient.Add("ws01", ID);
                        }
                        // The lambda captures this request and this instance, so Send replies to
                        // the session that asked.
                        taskWS01 = new Task(() =>
                        {
                            bool isPcscPolling = false;
                            ReturnInfo<RtnMessage> retpc = new ReturnInfo<RtnMessage>();
                            do
                            {
                                // A new PcscSocketBusiness is created on every pass; an RtnCode of
                                // 1 means a card UID was read, and only that case sends a reply.
                                PcscSocketBusiness pss = new PcscSocketBusiness();
                                RtnMessage uid = pss.GetCardUID();
                                if (uid.RtnCode == 1)
                                {
                                    retpc.Data = uid;
                                    retpc.IsSuccess = true;
                                    retpc.Message = "有数据";
                                    this.Send(JsonConvert.SerializeObject(retpc));
                                }
                                // The pause sets the poll rate to one read every 3 seconds, and it
                                // blocks the pool thread while waiting.
                                System.Threading.Thread.Sleep(3000);
                                // The loop repeats only while no UID has been sent, so it stops
                                // after the first successful read or once the page has left.
                                isPcscPolling = !retpc.IsSuccess && taskWS01.Status == TaskStatus.Running && State == WebSocketState.Open;
                            } while (isPcscPolling);
                        });
                        taskWS01.Start();
                    }
                    #endregion

                    # region B.	打开监控控件
                    if (request.Code == "pcsc02")
                    {

                        if (!dicClient.ContainsKey("ws02"))
                        {
                            dicClient.Add("ws02", ID);
                        }

                        // Clearing the flag before the new task starts lets a fresh monitor loop
                        // run after an earlier state "2" request ended the previous ones.
                        taskWS02NeedClose = false;
                        // Example: a state "1" request calls StartMonitor. If it returns true,
                        // later passes send nothing and the loop idles every 3 s. A later state
                        // "2" request closes the control and sets the flag, so both loops stop. A
                        // state other than "1" or "2" idles until the page leaves.
                        taskWS02 = new Task(() =>
                       {
                           bool isMonitor = false;
                           ReturnInfo retMonitor = new ReturnInfo();

                           do
                           {
                               MonitorBussiness mb = new MonitorBussiness();
                               if (request.MonitorState == "1" && retMonitor.IsSuccess == false)
                               {
                                   retMonitor.IsSuccess = mb.StartMonitor();
                                   retMonitor.Message = "已开启监控控件";
                                   this.Send(JsonConvert.SerializeObject(retMonitor));
                               }
                               if (request.MonitorState == "2")
                               {
                                   mb.CloseMonitor();
                                   retMonitor.IsSuccess = false;
                                   // This flag, reset by each pcsc02 request, ends the session's
                                   // monitor loops.
                                   taskWS02NeedClose = true;
                                   retMonitor.Message = "已关闭监控控件";
                                   this.Send(JsonConvert.SerializeObject(retMonitor));
                               }
                               System.Threading.Thread.Sleep(3000);
                               // This loop ends once state "2" has closed the control or the page
                               // has left; StartMonitor is retried only while the previous attempt
                               // reported failure.
                               isMonitor = taskWS02.Status == TaskStatus.Running && State == WebSocketState.Open && !taskWS02NeedClose;
                           }
                           while (isMonitor);

                       });
                        taskWS02.Start();
                    }
                    #endregion

                    #region C.	感应器串口重连
                    if (request.Code == "pcsc03")
                    {

                        if (!dicClient.ContainsKey("ws03"))
                        {
                            dicClient.Add("ws03", ID);
                        }
                        // The MonitorBussiness instance is created once here and reused for every
                        // reconnect attempt of this request.
                        taskWS03 = new Task(() =>
                        {
                            MonitorBussiness mb = new MonitorBussiness();
                            ReturnInfo retCom = new ReturnInfo();
                            bool isComRe = false;
                            do
                            {
                                retCom.IsSuccess = mb.ComReBooth();
                                this.Send(JsonConvert.SerializeObject(retCom));

                                System.Threading.Thread.Sleep(3000);
                                // The serial reconnect is retried every 3 seconds until ComReBooth
                                // reports success or the page leaves, and every attempt is sent.
                                isComRe = taskWS03.Status == TaskStatus.Running && State == WebSocketState.Open && !retCom.IsSuccess;
                            } while (isComRe);


                        });
                        taskWS03.Start();
                    }
                    #endregion

                    #region 二、发送封条信息(安卓读取封条信息)
                    if (request.Code == "pcsc04")
                    {
                        if (!dicClient.ContainsKey("ws04"))
                        {
                            dicClient.Add("ws04", ID);
                        }
                        
                        ReturnInfo ret = new ReturnInfo();

                        // A one-shot task: it runs GetSendMessageBusiness once with the request's
                        // vehicle data and sends the ReturnInfo it gets, with no retry.
                        taskWS04 = new Task(() =>
                        {
                            SealMessageAndroidBusiness sm = new SealMessageAndroidBusiness();
                            ret = sm.GetSendMessageBusiness(request.VICSInfo);
                            this.Send(JsonConvert.SerializeObject(ret));
                        });
                        taskWS04.Start();
                    }
                    #endregion

                    #region 三、获取封条信息(安卓返回封条信息)                    
                    if (request.Code == "pcsc05")
                    {
                        if (!dicClient.ContainsKey("ws05"))
                        {
                            dicClient.Add("ws05", ID);
                        }
                        List<ReturnInfo<SealsInfoDbDto>> Message = null;
                        // A one-shot task: the list of seal results read back for the request's
                        // vehicle is serialized as a JSON array and sent once.
                        taskWS05 = new Task(() =>
                        {
                            SealMessageAndroidBusiness sm = new SealMessageAndroidBusiness();
                            Message = sm.ReturnRecivedMessage(request.VICSInfo);
                            this.Send(JsonConvert.SerializeObject(Message));
                            
                        });
                        taskWS05.Start();
                    }

                    // Reports the device IP: the address is fetched every 3 seconds, and the first
                    // non-empty value is sent and ends the loop.
                    if (request.Code == "pcsc06")
                    {
                        if (!dicClient.ContainsKey("ws06"))
                        {
                            dicClient.Add("ws06", ID);
                        }
                        taskWS06 = new Task(() =>
                        {
                            ReturnInfo retMessage = new ReturnInfo();
                            bool isSource = false;
                            do
                            {
                                // GetClientIP is read again on every pass, so a value that was
                                // empty before can appear on a later pass.
                                retMessage.Message = ClientHelper.GetClientIP();
                                if (!string.IsNullOrEmpty(retMessage.Message))
                                {
                                    this.Send(JsonConvert.SerializeObject(retMessage));
                                }
                                    
                                System.Threading.Thread.Sleep(3000);
                                //taskWS06是用户的会话界面超时或者用户已经关闭退出,获取设备ip地址为空
                                isSource = taskWS06.Status == TaskStatus.Running && State == WebSocketState.Open && string.IsNullOrEmpty(retMessage.Message);

                            } while (isSource);


                        });
                        taskWS06.Start();
                    }
                    #endregion

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnMessageException：" + ex.Message);
            }

        }

        /// <summary>
        /// Finds the slot key for this session and disposes the matching task only if it has
        /// already run to completion; nothing here stops a loop that is still running.
        /// </summary>
        protected override void OnClose(CloseEventArgs e)
        {

            string key = string.Empty;
            // The keys are copied to a list and searched in enumeration order. The first key whose
            // value equals this session's ID is taken, so at most one task is checked. If this
            // session sent no request, key stays empty and no task is touched.
            List<string> keys = dicClient.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                if (dicClient[keys[i]] == ID)
                {
                    key = keys[i];
                    break;
                }
            }
            // Only a task that has finished normally is disposed; a loop ends at its next test, as
            // the session is no longer open.
            if (key == "ws01" && taskWS01 != null && taskWS01.Status == TaskStatus.RanToCompletion)//判断其他任务是否已经结束
            {
                taskWS01.Dispose();
            }
            if (key == "ws02" && taskWS02 != null && taskWS02.Status == TaskStatus.RanToCompletion)
            {
                taskWS02.Dispose();
            }
            if (key == "ws03" && taskWS03 != null && taskWS03.Status == TaskStatus.RanToCompletion)
            {
                taskWS03.Dispose();
            }
            if (key == "ws04" && taskWS04 != null && taskWS04.Status == TaskStatus.RanToCompletion)//判断其他任务是否已经结束
            {
                taskWS04.Dispose();
            }
            if (key == "ws05" && taskWS05 != null && taskWS05.Status == TaskStatus.RanToCompletion)//判断其他任务是否已经结束
            {
                taskWS05.Dispose();
            }
            if (key == "ws06" && taskWS06 != null && taskWS06.Status == TaskStatus.RanToCompletion)//判断其他任务是否已经结束
            {
                taskWS06.Dispose();
            }
            Console.WriteLine("Connection Closed");
            base.OnClose(e);
        }

        /// <summary>
        /// Errors are only written to the console, and the base handler is then called as usual.
        /// </summary>
        protected override void OnError(ErrorEventArgs e)
        {
            Console.WriteLine("Error: " + e.Message);
            base.OnError(e);
        }

        /// <summary>
        /// 解析json字符串
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        static ReturnInfo AnalysisJson(string json)
        {
            // The parsed token is discarded; parsing serves only as validation. Only
            // JsonReaderException is turned into a failure here, and other exceptions go on to the
            // catch in OnMessage.
            ReturnInfo returnInfo = new ReturnInfo();
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(json);
                returnInfo.IsSuccess = true;
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                returnInfo.IsSuccess = false;
                returnInfo.Message = ex.Message;
            }
            return returnInfo;

        }

        /// <summary>
        /// socket请求
        /// </summary>
        class WebSocket_Ws
        {
            /// <summary>
            /// 系统ID
            /// </summary>
            public string Code { get; set; }
            /// <summary>
            /// 程序ID
            /// </summary>
            public string AppId { get; set; }
            /// <summary>
            /// 工位station：A B C
            /// </summary>
            public string Station { get; set; }
            /// <summary>
            /// 监控控件状态（1：开启  2：关闭），仅开启监控控件接口需要此值
            /// </summary>
            public string MonitorState { get; set; }
            /// <summary>
            /// 车辆信息类
            /// </summary>
            public VICSConnectionInfo VICSInfo { get; set; }
        }
    }
}
