/*
 * Reads single settings from Config.xml in the program directory, reloading the file on every call
 * and taking the first top-level child element named by the key.
 */
using System;
using System.IO;
using System.Xml;

namespace ToolGroup
{
    /// <summary>
    /// 读取程序目录下的配置文件 Config.xml，每个键一个元素
    /// </summary>
    public class RWxml
    {
        string m_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.xml");

        /// <summary>
        /// 键不存在或为空时返回 ""
        /// </summary>
        public string ReadValue(string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(m_path);
            XmlElement node = doc.DocumentElement[key];
            if (node == null)
            {
                return "";
            }
            return node.InnerText;
        }
    }
}
