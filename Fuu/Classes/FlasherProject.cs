/*
 * Combines a flasher configuration with a firmware, a device and options, and saves or loads it as
 * one XML file in the user's projects folder. Save writes a single project element whose
 * attributes are the product, the method and any non-null cpu, firmware, device and options. Load
 * reads them back and asks FlasherConfig.Create to find the configuration again in the default
 * catalog, so a project is tied to its catalog entry by product and method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using VeldaNix.LibCs;

namespace Fuu.Classes
{
    /// <summary>
    /// A flasher configuration with the firmware file and the device to flash. Saved projects are
    /// kept one file each in the user's projects folder.
    /// </summary>
    public class FlasherProject
    {
        /// <summary>
        /// Save, Load and List all build their paths from this subfolder of the user folder.
        /// </summary>
        private const string PROJECTS_FOLDER = "projects";
        private const string PROJECT_EXTENSION = ".xml";

        public string Name { get; set; }
        public FlasherConfig Config { get; set; }
        public string Firmware { get; set; }
        public string Device { get; set; }
        public string Options { get; set; }

        /// <summary>
        /// A null configuration, which FlasherConfig.Create returns for an unknown product or
        /// method, gives a null project; null firmware, device or options are kept as they are.
        /// </summary>
        public static FlasherProject Create(FlasherConfig config, string firmware, string device, string options)
        {
            if (config == null)
                return null;

            return new FlasherProject() { Config = config, Firmware = firmware, Device = device, Options = options };
        }

        /// <summary>
        /// A project named board becomes board.xml in the projects folder; the name is used as
        /// given.
        /// </summary>
        private static string ProjectFile(string name)
        {
            return Path.Combine(FuuUtils.GetUserFolder(PROJECTS_FOLDER), name + PROJECT_EXTENSION);
        }

        /// <summary>
        /// Null when the project doesn't exist or its configuration is no longer in the catalog.
        /// </summary>
        public static FlasherProject Load(string name)
        {
            string fileName = ProjectFile(name);
            if (!File.Exists(fileName))
                return null;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (Exception e)
            {
                Logger.Error("Error while reading the project " + name + ": " + e.Message);
                return null;
            }

            XmlElement node = doc.DocumentElement;
            // A null catalog path makes Create load the catalog beside the program, and a cpu
            // attribute, when present, replaces the catalog's cpu.
            FlasherConfig config = FlasherConfig.Create(node.GetAttribute("product"), node.GetAttribute("method"), Attribute(node, "cpu"), null);
            FlasherProject project = Create(config, Attribute(node, "firmware"), Attribute(node, "device"), Attribute(node, "options"));
            if (project != null)
                project.Name = name;
            return project;
        }

        /// <summary>
        /// Maps an absent attribute to null, matching Save, which leaves null fields out, so an
        /// unset cpu keeps the catalog's value.
        /// </summary>
        private static string Attribute(XmlElement node, string name)
        {
            return node.HasAttribute(name) ? node.GetAttribute(name) : null;
        }

        /// <summary>
        /// Config must be set, because its product and method are always written. The name is taken
        /// only after the file is written; on failure the error is logged and the previous name
        /// stays.
        /// </summary>
        public bool Save(string name)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("project");
            node.SetAttribute("product", Config.Product);
            node.SetAttribute("method", Config.MethodAsString());
            if (Config.Cpu != null)
                node.SetAttribute("cpu", Config.Cpu);
            if (Firmware != null)
                node.SetAttribute("firmware", Firmware);
            if (Device != null)
                node.SetAttribute("device", Device);
            if (Options != null)
                node.SetAttribute("options", Options);
            doc.AppendChild(node);

            try
            {
                // The folder may not exist before the first save; writing the file replaces any
                // project saved under the same name.
                Directory.CreateDirectory(FuuUtils.GetUserFolder(PROJECTS_FOLDER));
                doc.Save(ProjectFile(name));
            }
            catch (Exception e)
            {
                Logger.Error("Error while saving the project " + name + ": " + e.Message);
                return false;
            }

            Name = name;
            return true;
        }

        public static List<string> List()
        {
            List<string> names = new List<string>();
            string folder = FuuUtils.GetUserFolder(PROJECTS_FOLDER);
            if (Directory.Exists(folder))
            {
                foreach (string fileName in Directory.GetFiles(folder, "*" + PROJECT_EXTENSION))
                    names.Add(Path.GetFileNameWithoutExtension(fileName));
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }

        /// <summary>
        /// A firmware is always needed; a device for every method but those that find it themselves
        /// (a DFU device, a BLE device chosen in a dialog).
        /// </summary>
        public bool Valid()
        {
            if (Config == null || string.IsNullOrWhiteSpace(Firmware))
                return false;

            switch (Config.Method)
            {
                case FlasherConfig.FlasherMethod.atmel_dfu:
                case FlasherConfig.FlasherMethod.d600_winble:
                    return true;
                default:
                    // For rl78ubl, a device of only spaces counts as missing, so the project is
                    // not valid.
                    return !string.IsNullOrWhiteSpace(Device);
            }
        }
    }
}
