/*
 * Runs a laser marking station. On load it reads I/O port numbers and a template path from an XML
 * config, initializes the marking card through MarkJcz, opens COM1 and starts a thread that reads
 * carriage-return-terminated commands from that port. A "GA" command loads a named .ezd template
 * and a "C2" command replaces named text objects, and each is answered on the same port with OK or
 * NG. A start/stop button runs a second thread that polls an input port and, on each signal, marks
 * and drives busy and done outputs. The enableMark flag and the button's caption hold the running
 * state that these paths share.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using MarkCSharp.Properties;
using MarkEzd;
using LogTools;
using ToolGroup;
using System.IO;
using System.IO.Ports;

namespace MarkCSharp
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Cleared when either the card or the serial port fails to start; Form1_Load raises the
        /// ready output only if it is still true.
        /// </summary>
        public bool B_Ready = true; //激光器是否准备成功

        RWxml m_xmlRW = new RWxml();
        public bool enableMark;
        /// <summary>
        /// Input and output port numbers read from config in Form1_Load; a key whose value is empty
        /// leaves its field at 0.
        /// </summary>
        int n_mark;
        int n_markOut;
        int n_markEndOut;
        int readyOut;
        /// <summary>
        /// Template folder prefix that myLoadFile joins directly to a received name, so it needs
        /// its trailing separator.
        /// </summary>
        string strFileName = "";

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (m_xmlRW.ReadValue("标刻信号IN") != "")
            {
                n_mark = Convert.ToInt32(m_xmlRW.ReadValue("标刻信号IN"));
            }

            if (m_xmlRW.ReadValue("准备好信号OUT") != "")
            {
                readyOut = Convert.ToInt32(m_xmlRW.ReadValue("准备好信号OUT"));
            }

            if (m_xmlRW.ReadValue("标刻中信号OUT") != "")
            {
                n_markOut = Convert.ToInt32(m_xmlRW.ReadValue("标刻中信号OUT"));
            }

            if (m_xmlRW.ReadValue("标刻结束OUT") != "")
            {
                n_markEndOut = Convert.ToInt32(m_xmlRW.ReadValue("标刻结束OUT"));
            }

            strFileName = m_xmlRW.ReadValue("加载路径");
            //加载Log
            LogTools.WriteLog.BindListBox(this.listBox1);
            LogTools.WriteLog.SetSaveMonth(6);
            //初始化打标卡
            if (MarkJcz.InitLaser(this.Handle))
            {
                LogTools.WriteLog.ShowMessageToList("激光器初始化成功", true);
            }
            else
            {
                MessageBox.Show("打标卡初始化失败");
                LogTools.WriteLog.ShowMessageToList("打标卡初始化失败", true);
                B_Ready = false;
            }
            //创建线程执行串口
            open();
            // The reading thread starts only if COM1 opened. It is a foreground thread that never
            // returns, which is why the close path ends the process with Kill.
            if (_tempcom.IsOpen)
            {
                Thread _bfthread = new Thread(new ThreadStart(_tempcom_DataReceived));
                _bfthread.Start(); 
            }

            // The ready output stays off if either step failed, because open() also clears
            // B_Ready.
            if(B_Ready)
                MarkJcz.WritePort(readyOut, true);
        }
        /// <summary>
        /// A static port shared by open, the reading thread and SendData.
        /// </summary>
        public static SerialPort _tempcom;          //声明新的串口
        public static bool _bContinueSending = false;   //定义变量判断是否继续发送

        /// <summary>
        /// Maps 0..3 to None, One, OnePointFive and Two; any other value falls back to None.
        /// </summary>
        public static StopBits GetStopBitByValue(int nIndex)
        {
            switch (nIndex)
            {
                case 0:
                    return StopBits.None;
                case 1:
                    return StopBits.One;
                case 2:
                    return StopBits.OnePointFive;
                case 3:
                    return StopBits.Two;
                default:
                    return StopBits.None;
            }
        }//赋值实例化串口停止位设备
        /// <summary>
        /// Tests the letters in the order N, E, M, S, O and returns on the first one found, so a
        /// string holding several of them gets the earliest in that order; no match gives None.
        /// </summary>
        public static Parity GetParityByName(string strName)
        { 
            if (strName.Contains("N"))//校验无
            {
                return Parity.None;
            }
            else if (strName.Contains("E"))//校验偶
            {
                return Parity.Even;
            }
            else if (strName.Contains("M"))
            {
                return Parity.Mark;
            }
            else if (strName.Contains("S"))
            {
                return Parity.Space;
            }
            else if (strName.Contains("O"))//校验奇
            {
                return Parity.Odd;
            }
            else
            {
                return Parity.None;
            }
        }//赋值校验位设定

        /// <summary>
        /// Polls the port instead of using the DataReceived event. Bytes gather in recData until a
        /// read chunk ends with 0x0D, and then the whole packet is decoded with the system default
        /// code page.
        /// </summary>
        private void _tempcom_DataReceived()
        {
            List<byte> recData = new List<byte>();
            while (true)
            {
                int n = _tempcom.BytesToRead;   //串口缓存区的字节数
                byte[] buf = new byte[n];
                string strData = "";           // 定义全局变量存储返回数据
                int m = _tempcom.Read(buf, 0, n);
                // A zero-byte read goes straight back to polling without the 100 ms sleep.
                if(m>=1)
                {
                    recData.AddRange(buf);
                    // Only the last byte of the current chunk is tested, so the carriage return
                    // must end a read for the packet to close.
                    if (buf[m-1] == 0x0D)  //结尾是回车代表这个包发送完成
                    {
                        byte[] recData_byte = new byte[recData.Count];
                        recData.CopyTo(recData_byte);
                        strData = Encoding.Default.GetString(recData_byte, 0, recData_byte.Length);
                        // A length above 4 leaves at least one payload character after the
                        // 3-character prefix and the final carriage return.
                        if(strData != "" && strData != "Noread" && strData.Length >4 )   //如果数据不为空,不是错误,大于4
                        {
                            if(strData.Substring(0,2)== "GA")   //加载模板
                            {
                                // Drops the 3-character prefix such as "GA," and the final
                                // carriage return: "GA,A1\r" has length 6, so Substring(3, 2)
                                // gives "A1".
                                string templateName = strData.Substring(3, strData.Length - 4);
                                LogTools.WriteLog.ShowMessageToList("收到服务端加载模板：" + templateName, true);
                                myLoadFile(templateName); //加载模板
                            }
                            else if(strData.Substring(0, 2) == "C2")    //操作替换文本
                            {
                                string allData = strData.Substring(3, strData.Length - 4);
                                LogTools.WriteLog.ShowMessageToList("收到服务端替换文本数据：" + allData, true);
                                // For example "C2,LOT,7\r" gives "LOT,7", which splits into the
                                // name/value pair ["LOT","7"].
                                string[] sArray = allData.Split(',');
                                myChange(sArray);   //更改对应的数据
                            }
                        }
                        // Bytes that arrived while the command was handled are also discarded, so
                        // the next packet starts from an empty buffer.
                        recData.Clear();
                        _tempcom.DiscardInBuffer();  //清空接收缓冲区
                        Thread.Sleep(100);   //延时100毫秒
                    }
                    else
                    {
                        Thread.Sleep(100);   //延时100毫秒
                    }
                }
            }
        }//通过方法实现接收数据线程

        /// <summary>
        /// Uses the same default code page that the reading thread decodes with.
        /// </summary>
        private void SendData(string str)
        {
            byte[] data = System.Text.Encoding.Default.GetBytes(str);
            _tempcom.Write(data, 0, data.Length);
        }            //字符串翻译成字节流并发送

        /// <summary>
        /// Closes and reopens an existing port or creates a new one, then applies fixed COM1 9600
        /// 8N1 settings. A failure clears B_Ready and shows a message instead of throwing.
        /// </summary>
        private void open()
        {
            if (_tempcom != null)
            {
                if (_tempcom.IsOpen)
                {
                    _tempcom.Close();
                }
            }
            else
            {
                _tempcom = new SerialPort();
            }
            try
            {
                _tempcom.PortName = "COM1";//串口名
                _tempcom.BaudRate = int.Parse("9600");//波特率
                _tempcom.DataBits = int.Parse("8");//数据位
                _tempcom.Parity = GetParityByName("N");//校验位
                _tempcom.StopBits = GetStopBitByValue(1);//停止位
                _tempcom.Open();
                LogTools.WriteLog.ShowMessageToList("初始化串口连接成功！", true);
            }
            catch (System.Exception ex)
            {
                B_Ready = false;
                System.Windows.Forms.MessageBox.Show("初始化串口异常:" + ex.Message);
                LogTools.WriteLog.ShowMessageToList(ex.Message, true);
            }
        }//打开串口


        private void button1_Click(object sender, EventArgs e)
        {

            // The caption doubles as the running state, and Form1_FormClosing reads it as well.
            if (button1.Text == "开始自动打标")
            {
                button1.Text = "停止自动打标";
                button1.BackColor = System.Drawing.Color.Green;

                // Set before the thread starts: Dowork returns at once while it is false.
                enableMark = true;
                // A new thread starts only if none is alive. A thread still finishing its last
                // mark after a stop keeps running and picks up the restored flag.
                if (MainWork == null || !MainWork.IsAlive)
                {
                    MainWork = new Thread(new ThreadStart(Dowork));
                    MainWork.IsBackground = true;
                    MainWork.Start();
                }
                LogTools.WriteLog.ShowMessageToList("开始自动打标", true);
               
               
            }
            else if (button1.Text == "停止自动打标")
            {
                button1.Text = "开始自动打标";
                button1.BackColor = System.Drawing.Color.Gray;
                enableMark = false;
                MarkJcz.StopMark();
                LogTools.WriteLog.ShowMessageToList("停止自动打标", true);
            }
        }
        Thread MainWork; //自动加工线程
        #region 线程加工
        /// <summary>
        /// Loops until enableMark is cleared; the flag is checked only between iterations, so a
        /// mark already started finishes its output sequence.
        /// </summary>
        private  void Dowork()
        {
            while (enableMark)
            {
                // The input is read as a level, not as an edge, so a signal still on after the 500
                // ms done pulse starts another mark.
                if (MarkEzd.MarkJcz.ReadPort(n_mark))//接收到信号
                {
                    LogTools.WriteLog.ShowMessageToList("收到打标信号", true);
                    // The busy output is set before Mark and cleared after it returns; the done
                    // output is then pulsed for 500 ms.
                    MarkJcz.WritePort(n_markOut, true);
                    MarkEzd.MarkJcz.Mark(false); //直接调用标刻
                    MarkJcz.WritePort(n_markOut, false);

                    MarkJcz.WritePort(n_markEndOut, true);
                    Thread.Sleep(500);
                    MarkJcz.WritePort(n_markEndOut, false);
                }
            }
        }
        #endregion
        
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while automatic marking runs, so the worker thread is never left
            // driving outputs.
            if (button1.Text == "停止自动打标")
            {
                MessageBox.Show("自动加工中，请先停止停止加工");
                e.Cancel = true;
                return;
            }

            if (MessageBox.Show("  是否关闭程序？", "提示：", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
            {
                LogTools.WriteLog.ShowMessageToList("关闭程序", true);
                MarkJcz.Close();
                // Ends the whole process, including the serial thread that would otherwise keep it
                // alive.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                this.Close();
            }
            else
            {
                e.Cancel = true;
                return;
            }


        }

        private void myLoadFile (string templateName)
        {
            // With strFileName "C:\Tpl\" and name "A1" this gives "C:\Tpl\A1.ezd"; without the
            // trailing separator the name is glued onto the last folder name.
            string fullPath = strFileName + templateName + ".ezd";

            //打印出当前正在便衣的模板名
            this.txtPath.Invoke(
            new EventHandler(
                delegate (object sender, EventArgs e)
                {
                    // Goes through Invoke because myLoadFile is called from the serial reading
                    // thread.
                    this.txtPath.Text = fullPath;
                }));

            string sendBack = "";

            // The folder check runs first, so a name that resolves outside the template folder
            // never reaches LoadEzdFile and is answered NG.
            if (IsInTemplateFolder(fullPath) && MarkJcz.LoadEzdFile(fullPath, false))
            {
                MarkJcz.ShowPreviewBmp(pixBoxView);
                LogTools.WriteLog.ShowMessageToList("加载模板成功！", true);
                //向服务端发送字符
                sendBack = "GA,OK" + "\r\n";   //向单片机发送字符串
            }
            else
            {
                LogTools.WriteLog.ShowMessageToList("加载模板失败！", true);
                //向服务端发送字符
                sendBack = "GA,NG" + "\r\n";   //向单片机发送字符串
            }
            SendData(sendBack);//发送数据
            LogTools.WriteLog.ShowMessageToList("向服务端发送数据：" + sendBack, true);

        }

        /// <summary>
        /// Resolves both paths to absolute form, which collapses ".." segments, and accepts only a
        /// target under the base folder. An empty strFileName means the current directory.
        /// </summary>
        private bool IsInTemplateFolder(string fullPath)
        {
            try
            {
                string sep = Path.DirectorySeparatorChar.ToString();
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(strFileName) ? "." + sep : strFileName);
                if (!baseFull.EndsWith(sep))
                {
                    // A base without a trailing separator is treated as a file-name prefix and its
                    // parent is used: "C:\Tpl\mk_" becomes "C:\Tpl\".
                    baseFull = Path.GetDirectoryName(baseFull);
                    if (!baseFull.EndsWith(sep))
                    {
                        baseFull += sep;
                    }
                }
                string target = Path.GetFullPath(fullPath);
                // Comparing against the base with its separator keeps a sibling such as "C:\Tpl2\"
                // from matching "C:\Tpl\". Any exception while resolving, such as invalid
                // characters, gives false.
                return target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void myChange (string[] sArray)
        {
            bool boolText = true;
            //向服务端发送字符
            string sendBack = "";

            // An odd count cannot form name/value pairs, so the method returns without changing
            // text or sending any reply.
            if ((sArray.Length % 2) != 0)//偶尔收到错误后的数据解析异常，需要return
            {
                return;
            }

            // Steps through name/value pairs, so i is always even and the inner test always
            // passes.
            for (int i = 0; i < sArray.Length; i = i+2)
            {
                if (i%2 == 0)
                {
                    if (!MarkJcz.ChangeTextByName(sArray[i], sArray[i + 1]))
                    {
                        // A failed pair marks the reply NG, but the remaining pairs are still
                        // applied.
                        boolText = false;
                    }
                }
            }
            MarkJcz.ShowPreviewBmp(pixBoxView);

            
            if (boolText)
            {
                sendBack = "C2,OK" + "\r\n";   //向单片机发送字符串
            }
            else
            {
                sendBack = "C2,NG" + "\r\n";   //向单片机发送字符串
            }
            SendData(sendBack);//发送数据
            LogTools.WriteLog.ShowMessageToList("向服务端发送数据：" + sendBack, true);

        }
    }
}
