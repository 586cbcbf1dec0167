/*
 * Builds product descriptions from an XML node, or from an id, title and single flasher config,
 * and tracks which of the product's flasher configs is active. CreateFromNode reads the optional
 * attributes, then hands firmware, flasher list and selecter parsing to their own factories,
 * rewrapping any failure with a step-specific message. SelectFlasherConfig indexes
 * supportedFlasherConfigs, so it needs that list filled first.
 */
using VeldaNix.Flashers.Fuu;
using VeldaNix.LibCs;
using System;
using System.Collections.Generic;
using System.Xml;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable StringIndexOfIsCultureSpecific.1

namespace Fuu.Classes
{
	public class Product
	{
		public string activeDevice;
		public string id { get; set; }
		public string title { get; set; }
		public string icon { get; set; }
		public string help { get; set; }
		public Firmware firmware { get; set; }
		public List<FlasherConfig> supportedFlasherConfigs { get; private set; }
		public FlasherConfig activeProductFlasher { get; private set; }
		public Selecter selecter { get; set; }

		public Product()
		{

		}

		/// <summary>
		/// A negative index clears the selection and still returns true. An index past the end
		/// returns false and keeps the current selection. With two configs, index 2 fails and index
		/// 1 picks the second.
		/// </summary>
		public bool SelectFlasherConfig(int index)
		{
			Logger.Trace("Select flasher config " + index);
			if (index < 0)
			{
				activeProductFlasher = null;
			}
			else if (index >= supportedFlasherConfigs.Count)
			{
				return false;
			}
			else
			{
				activeProductFlasher = supportedFlasherConfigs[index];
				Logger.Trace("Selected method " + activeProductFlasher.MethodAsString());
			}

			return true;
		}

		/// <summary>
		/// The flasher config is the product's only one; the product has no firmware or selecter.
		/// </summary>
		public static Product CreateFromParameters(string id, string title, FlasherConfig productFlasher)
		{
			return new Product()
			{
				title = title,
				id = id,
				supportedFlasherConfigs = new List<FlasherConfig>() { productFlasher },
			};
		}

		public static Product CreateFromNode(XmlNode productNode)
		{
			Product p = new Product();

			// Unlike title, icon and help, id is read without a null check, so the node must carry
			// an id attribute.
			p.id = productNode.Attributes["id"].Value;
			if (productNode.Attributes["title"] != null)
			{
				p.title = productNode.Attributes["title"].Value;
			}

			if (productNode.Attributes["icon"] != null)
			{
				p.icon = productNode.Attributes["icon"].Value;
			}

			if (productNode.Attributes["help"] != null)
			{
				p.help = productNode.Attributes["help"].Value;
			}

			try
			{
				p.firmware = Firmware.CreateFromNode(productNode);
			}
			catch (Exception e)
			{
				Logger.Error("Error while creating a firmware from a product: " + e.Message);
				// Rethrowing as a plain Exception keeps only the message text, so callers learn
				// which parsing step failed but not the original exception type.
				throw new Exception("Error while creating the product's firmware: " + e.Message);
			}


			try
			{
				p.supportedFlasherConfigs = FlasherConfig.CreateFromNode(productNode);
			}
			catch (Exception e)
			{
				Logger.Error("Error while getting the list of flashers: " + e.Message);
				throw new Exception("Error while getting the list of flashers: " + e.Message);
			}

			try
            {
				p.selecter = Selecter.CreateFromNode(productNode);
			}
			catch (Exception e)
				{
				Logger.Error("Error while creating a selecter from a product: " + e.Message);
				throw new Exception("Error while creating the product's selecter: " + e.Message);
			}


			return p;
		}
	}
}
