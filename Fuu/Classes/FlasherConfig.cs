using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using VeldaNix.LibCs;

namespace Fuu.Classes
{
    /// <summary>
    /// One way to flash a product: the method, the CPU it targets and the device used by default,
    /// as the product catalog (products.xml) lists them.
    /// </summary>
    public class FlasherConfig
    {
        /// <summary>
        /// DO NOT EDIT IF YOU UDPATE XML FILES!!
        /// The names are the values of the flasher nodes' method attribute.
        /// </summary>
        public enum FlasherMethod { rl78ubl, rl78flash, rxnetubl, atmel_dfu, bgmgbl_serial, bgmgbl_telnet, d600_winble, rx651subl };

        public const string CatalogFileName = "products.xml";

        public string Product { get; private set; }
        public FlasherMethod Method { get; private set; }
        public string Cpu { get; private set; }
        public string DefaultDevice { get; private set; }

        public string CpuAsString()
        {
            return Cpu;
        }

        public string MethodAsString()
        {
            return Method.ToString();
        }

        /// <summary>
        /// Loads the product catalog; null names the one shipped beside the program.
        /// </summary>
        public static XmlDocument LoadCatalog(string catalogFile)
        {
            if (catalogFile == null)
                catalogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CatalogFileName);

            XmlDocument doc = new XmlDocument();
            doc.Load(catalogFile);
            return doc;
        }

        /// <summary>
        /// Finds the product and its method in the catalog; the first method when none is given.
        /// A cpu replaces the catalog's one. Null for an unknown product or a method it doesn't offer.
        /// </summary>
        public static FlasherConfig Create(string product, string method, string cpu, string catalogFile)
        {
            XmlDocument doc;
            try
            {
                doc = LoadCatalog(catalogFile);
            }
            catch (Exception e)
            {
                Logger.Error("Error while reading the product catalog: " + e.Message);
                return null;
            }

            foreach (XmlNode productNode in doc.SelectNodes("/products/product"))
            {
                if (productNode.Attributes["id"] == null || !productNode.Attributes["id"].Value.Equals(product, StringComparison.OrdinalIgnoreCase))
                    continue;

                foreach (FlasherConfig config in CreateFromNode(productNode))
                {
                    if (method == null || config.MethodAsString().Equals(method, StringComparison.OrdinalIgnoreCase))
                    {
                        if (cpu != null)
                            config.Cpu = cpu;
                        return config;
                    }
                }
                Logger.Trace("The product {0} has no method {1}", product, method);
                return null;
            }

            Logger.Trace("Unknown product {0}", product);
            return null;
        }

        /// <summary>
        /// One configuration per flasher node of a product node.
        /// </summary>
        public static List<FlasherConfig> CreateFromNode(XmlNode productNode)
        {
            List<FlasherConfig> configs = new List<FlasherConfig>();

            foreach (XmlNode flasherNode in productNode.SelectNodes("flasher"))
            {
                if (flasherNode.Attributes["method"] == null)
                    throw new Exception("Error, the flasher's method attribute is not set");

                FlasherConfig config = new FlasherConfig();
                config.Product = productNode.Attributes["id"].Value;
                config.Method = (FlasherMethod)Enum.Parse(typeof(FlasherMethod), flasherNode.Attributes["method"].Value);
                if (flasherNode.Attributes["cpu"] != null)
                    config.Cpu = flasherNode.Attributes["cpu"].Value;
                if (flasherNode.Attributes["device"] != null)
                    config.DefaultDevice = flasherNode.Attributes["device"].Value;
                configs.Add(config);
            }

            return configs;
        }
    }
}
