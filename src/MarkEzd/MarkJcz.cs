/*
 * Wraps the native marking-card library MarkEzd.dll. Every call except StopMark takes m_lock, so
 * card calls from different threads run one at a time, and a nonzero native return code becomes
 * false. Output writes go through m_outData, a copy of the last written output word, so changing
 * one port keeps the others as they were. The preview bitmap is turned into a WinForms image, and
 * the port word is split into single-port results.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MarkEzd
{
    /// <summary>
    /// 打标卡 SDK（MarkEzd.dll）的封装；打标卡一次只接受一个调用，所以调用按顺序执行（StopMark 除外）
    /// </summary>
    public static class MarkJcz
    {
        /// <summary>
        /// The Unicode charset marshals the string arguments as UTF-16.
        /// </summary>
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_Initial(string strEzCadPath, bool bTestMode, IntPtr hOwnerWnd);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_LoadEzdFile(string strFileName);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr lmc1_GetPrevBitmap2(int nBMPWIDTH, int nBMPHEIGHT);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_ChangeTextByName(string strTextName, string strTextNew);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_Mark(bool bFlyMark);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_StopMark();
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_ReadPort(ref ushort data);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_WritePort(ushort data);
        [DllImport("MarkEzd.dll", CharSet = CharSet.Unicode)]
        static extern int lmc1_Close();

        static readonly object m_lock = new object();
        /// <summary>
        /// Starts at 0, so all outputs are treated as off until the first WritePort.
        /// </summary>
        static ushort m_outData; //最后写出的输出口状态

        public static bool InitLaser(IntPtr hOwner)
        {
            lock (m_lock)
            {
                // The program's base directory is passed as the library path with test mode off,
                // and only return code 0 counts as success.
                return lmc1_Initial(AppDomain.CurrentDomain.BaseDirectory, false, hOwner) == 0;
            }
        }

        /// <summary>
        /// bShowError 为 true 时失败会弹出错误码
        /// </summary>
        public static bool LoadEzdFile(string strFileName, bool bShowError)
        {
            int nErr;
            lock (m_lock)
            {
                nErr = lmc1_LoadEzdFile(strFileName);
            }
            // The message box is shown after the lock is released, so an open dialog does not
            // block other card calls.
            if (nErr != 0 && bShowError)
            {
                MessageBox.Show("加载模板失败，错误码：" + nErr);
            }
            return nErr == 0;
        }

        public static void ShowPreviewBmp(PictureBox pictureBox)
        {
            Image img;
            lock (m_lock)
            {
                // The preview is rendered at the picture box's current size and converted to an
                // Image while still under the lock; the image is then assigned on the UI thread.
                img = Image.FromHbitmap(lmc1_GetPrevBitmap2(pictureBox.Width, pictureBox.Height));
            }
            if (pictureBox.InvokeRequired)
            {
                pictureBox.Invoke(new Action(delegate { pictureBox.Image = img; }));
            }
            else
            {
                pictureBox.Image = img;
            }
        }

        public static bool ChangeTextByName(string strTextName, string strTextNew)
        {
            lock (m_lock)
            {
                return lmc1_ChangeTextByName(strTextName, strTextNew) == 0;
            }
        }

        /// <summary>
        /// 标刻完成后返回
        /// </summary>
        public static bool Mark(bool bFlyMark)
        {
            lock (m_lock)
            {
                return lmc1_Mark(bFlyMark) == 0;
            }
        }

        /// <summary>
        /// 不等待正在进行的 Mark，直接停止
        /// </summary>
        public static void StopMark()
        {
            // Because it takes no lock, this call can reach the card while Mark still holds m_lock
            // waiting for marking to end.
            lmc1_StopMark();
        }

        /// <summary>
        /// 输入口 nPort 是否有信号
        /// </summary>
        public static bool ReadPort(int nPort)
        {
            ushort data = 0;
            lock (m_lock)
            {
                lmc1_ReadPort(ref data);
            }
            // Port n is bit n of the input word: with data 8 only bit 3 is set, so ReadPort(3) is
            // true and ReadPort(0) is false.
            return (data & (1 << nPort)) != 0;
        }

        /// <summary>
        /// 只改变输出口 nPort，其它输出口保持最后写出的状态
        /// </summary>
        public static void WritePort(int nPort, bool bOn)
        {
            lock (m_lock)
            {
                if (bOn)
                {
                    // For example, turning ports 4 and 5 on gives 0x30, and turning 4 off then
                    // clears bit 4 and leaves 0x20.
                    m_outData = (ushort)(m_outData | (1 << nPort));
                }
                else
                {
                    m_outData = (ushort)(m_outData & ~(1 << nPort));
                }
                // The whole word is written each time, which is why m_outData has to mirror the
                // card's outputs.
                lmc1_WritePort(m_outData);
            }
        }

        public static void Close()
        {
            lock (m_lock)
            {
                lmc1_Close();
            }
        }
    }
}
