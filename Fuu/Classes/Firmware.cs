using System;

using VeldaNix.LibCs;
using System.Xml;

namespace Fuu.Classes
{
    public class Firmware
    {
        /// <summary>
        /// DO NOT EDIT IF YOU UDPATE XML FILES!!
        /// Only used in FirmwareType init function !
        /// </summary>
        public enum FirmwareType { hex, mot };
        /// <summary>
        /// DO NOT EDIT IF YOU UDPATE XML FILES!!
        /// 
        /// </summary>
        public enum FirmwareGroup { springprox, iwm2_scan };

        public FirmwareGroup group { get; set; }

        public string id { get; set; }

        public FirmwareType type { get; set; }

        public Firmware()
        {
        }

        /// <summary>
        /// Create a firmware instance based on a XML node
        /// </summary>
        /// <param name="productNode">The XML node</param>
        /// <returns>A Firmware instance</returns>
        public static Firmware CreateFromNode(XmlNode productNode)
        {
            Firmware f = new Firmware();

            if (productNode.HasChildNodes)
            {
                for (XmlNode firmwareNode = productNode.FirstChild; firmwareNode != null; firmwareNode = firmwareNode.NextSibling)
                {
                    if (firmwareNode.Name == "firmware") // We found the firmware node
                    {
                        // We find its group attribute
                        if (firmwareNode.Attributes["group"] != null)
                        {
                            string fGroup = firmwareNode.Attributes["group"].Value;
                            // We will now try to assignit to the FirmwareGroup type
                            try
                            {
                                f.group = (FirmwareGroup)Enum.Parse(typeof(FirmwareGroup), fGroup);
                            }
                            catch (Exception)
                            {
                                Logger.Error("Error, a firmware does not contains a valid group");
                                throw new Exception("Error, the firmware's group attribute is not valid");
                            }
                        }
                        else
                        {
                            throw new Exception("Error, the firmware's group attribute is not set");
                        }

                        // Then we find its id
                        if (firmwareNode.Attributes["id"] != null)
                        {
                            f.id = firmwareNode.Attributes["id"].Value;
                        }
                        else
                        {
                            throw new Exception("Error, the firmware's ID attribute is not set");
                        }

                        // And finally its type
                        if (firmwareNode.Attributes["type"] != null)
                        {
                            string fType = firmwareNode.Attributes["type"].Value;
                            // We will now try to assignit to the FirmwareType type
                            try
                            {
                                f.type = (FirmwareType)Enum.Parse(typeof(FirmwareType), fType);
                            }
                            catch (Exception)
                            {
                                Logger.Error("Error, a firmware does not contains a valid type");
                                throw new Exception("Error, the firmware's type attribute is not valid");
                            }
                        }
                        else
                        {
                            throw new Exception("Error, the firmware's type attribute is not set");
                        }

                        break;
                    }
                }
            }
            
            return f;
        }
    }
}
