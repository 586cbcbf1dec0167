using System.Collections.Generic;
using System.IO.Ports;
using System.Xml;

namespace Fuu.Classes
{
    /// <summary>
    /// How a product's device is chosen: a serial port, a network address, or nothing to choose
    /// (USB and BLE devices are found when flashing).
    /// </summary>
    public class Selecter
    {
        public string Type { get; private set; }
        public string Default { get; private set; }

        /// <summary>
        /// The devices to offer: the serial ports for a serial selecter, else the default alone.
        /// </summary>
        public List<string> Choices()
        {
            List<string> choices = new List<string>();
            if (Type == "serial")
                choices.AddRange(SerialPort.GetPortNames());
            if (!string.IsNullOrEmpty(Default) && !choices.Contains(Default))
                choices.Insert(0, Default);
            return choices;
        }

        public static Selecter CreateFromNode(XmlNode productNode)
        {
            Selecter s = new Selecter();
            XmlNode node = productNode.SelectSingleNode("selecter");
            if (node != null)
            {
                if (node.Attributes["type"] != null)
                    s.Type = node.Attributes["type"].Value;
                if (node.Attributes["default"] != null)
                    s.Default = node.Attributes["default"].Value;
            }
            return s;
        }
    }
}
