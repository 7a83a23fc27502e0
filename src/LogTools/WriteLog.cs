/*
 * Shows timestamped log lines in a bound ListBox, optionally appends them to a per-day file in the
 * Log folder under the program directory, and deletes day files older than a given number of
 * months. BindListBox sets the shared list that ShowMessageToList fills, and file appends are
 * serialized by one lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace LogTools
{
    /// <summary>
    /// 日志显示到列表，并保存到程序目录下 Log 文件夹，每天一个文件
    /// </summary>
    public static class WriteLog
    {
        static ListBox m_listBox;
        static readonly object m_fileLock = new object();
        static readonly string m_logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void BindListBox(ListBox listBox)
        {
            m_listBox = listBox;
        }

        /// <summary>
        /// 删除 month 个月以前的日志文件（按文件名的日期）
        /// </summary>
        public static void SetSaveMonth(int month)
        {
            if (!Directory.Exists(m_logPath))
            {
                return;
            }
            // With month 6, a file dated seven months ago falls before limit and is deleted, while
            // one dated five months ago stays; a file dated exactly on limit is kept because the
            // test is strict.
            DateTime limit = DateTime.Today.AddMonths(-month);
            foreach (string file in Directory.GetFiles(m_logPath, "*.log"))
            {
                DateTime day;
                // File names that do not parse as a yyyy-MM-dd date are skipped, not deleted.
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) && day < limit)
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// 显示带时间的一行到列表；bSave 为 true 时同时写入当天的日志文件
        /// </summary>
        public static void ShowMessageToList(string strMsg, bool bSave)
        {
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + strMsg;
            if (m_listBox != null)
            {
                if (m_listBox.InvokeRequired)
                {
                    // Invoke waits for the UI thread, so lines from other threads reach the list
                    // in call order.
                    m_listBox.Invoke(new Action<string>(AddToList), line);
                }
                else
                {
                    AddToList(line);
                }
            }
            if (bSave)
            {
                lock (m_fileLock)
                {
                    Directory.CreateDirectory(m_logPath);
                    // The file name comes from the same now as the line's stamp, so a line written
                    // across midnight lands in the day file it is stamped with.
                    File.AppendAllText(Path.Combine(m_logPath, now.ToString("yyyy-MM-dd") + ".log"), line + Environment.NewLine);
                }
            }
        }

        static void AddToList(string line)
        {
            m_listBox.Items.Add(line);
            m_listBox.TopIndex = m_listBox.Items.Count - 1;
        }
    }
}
