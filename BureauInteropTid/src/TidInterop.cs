/*
 * Asks a COM component, created from a ProgID, for the company databases on a given SQL Server
 * instance. GetTimeCompanies builds a request with GetXmlGetCompanyList and passes its text to the
 * component's Execute method by late binding, along with a by-ref string that receives the reply.
 * The reply must echo the command name and report an OK status before its Databases children are
 * read into TimeCompanyInfo entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Util;
using Util.Diagnostics;

namespace BureauInterop.Tid
{
	public class TidInterop
	{
		private static XmlDocument GetXmlGetCompanyList(string databaseInstanceName)
		{
			XmlDocument doc = new XmlDocument();

			XmlDeclaration xmldecl;
			// The request is sent as doc.InnerXml, which includes this declaration.
			xmldecl = doc.CreateXmlDeclaration("1.0", "ISO-8859-1", null);

			doc.InsertBefore(xmldecl, null);

			XmlElement root = doc.CreateElement("RootNode");


			XmlElement command_node = doc.CreateElement("Command");

			//Name=""
			XmlAttribute namedata = doc.CreateAttribute("Name");
			namedata.Value = "GetCompanyList";
			command_node.SetAttributeNode(namedata);

			//SQLServer="ServerName"
			XmlAttribute serverdata = doc.CreateAttribute("SQLServer");
			serverdata.Value = databaseInstanceName;
			command_node.SetAttributeNode(serverdata);

			//Database =""
			XmlAttribute dbdata = doc.CreateAttribute("Database");
			dbdata.Value = "";
			command_node.SetAttributeNode(dbdata);


			root.AppendChild(command_node);

			doc.AppendChild(root);
			return doc;
		}

		public class TimeCompanyInfo
		{
			public string CompanyName { get; set; }
			public string DatabaseName { get; set; }

		}


		public static bool GetTimeCompanies(string databaseInstanceName, out List<TimeCompanyInfo> timeCompanyInfoList)
		{
			Trace.Write("GetTimeCompanies start");
			bool time_status = true;

			timeCompanyInfoList = new List<TimeCompanyInfo>();
			XmlDocument doc = GetXmlGetCompanyList(databaseInstanceName);

			// InvokeMember writes the by-ref reply back into args[1], so the reply is read from
			// the array after the call.
			object[] args = new object[2];
			args[0] = doc.InnerXml; // Parameter to Execute(parameter, string out)
			args[1] = string.Empty; // Storage space for out parameter


			// Marking index 1 as by-ref lets Execute fill args[1].
			ParameterModifier modifier = new ParameterModifier(2);
			modifier[0] = false; // Input parameter
			modifier[1] = true;	// Output parameter

			ParameterModifier[] modifiers = { modifier };


			object time_comp = null;
			try
			{
				Type time_type = Type.GetTypeFromProgID("SPCSTid.Application");
				time_comp = Activator.CreateInstance(time_type);

				// A return that is not a boxed int becomes null through the as-cast and then fails
				// the HasValue check.
				int? result_value = time_type.InvokeMember("Execute",
						BindingFlags.InvokeMethod,
						null,
						time_comp,
						args,
						modifiers,
						null,
						null) as int?;


				// A negative return, such as -1, goes to the else branch and gives false without
				// parsing the reply.
				if (result_value.HasValue && result_value >= 0)
				{
					WrappedXmlDataDocument out_xmlDataDoc = new WrappedXmlDataDocument();
					out_xmlDataDoc.LoadXml(args[1] as string);

					System.Xml.XmlNode command_node = out_xmlDataDoc.SelectSingleNode("/RootNode/Command");
					// If a node or attribute is missing, this throws, and the catch below rethrows
					// it instead of returning false.
					time_status = command_node.Attributes["Name"].Value.Equals("GetCompanyList");
					if (time_status)
					{
						System.Xml.XmlNode status_node = out_xmlDataDoc.SelectSingleNode("/RootNode/Status");
						time_status = status_node.Attributes["RetVal"].Value.Equals("OK");
					}

					if (time_status)
					{
						System.Xml.XmlNode databases_node = out_xmlDataDoc.SelectSingleNode("/RootNode/Databases");
						foreach(XmlNode db in databases_node.ChildNodes)
						{
							TimeCompanyInfo timeCompanyInfo = new TimeCompanyInfo();
							timeCompanyInfo.DatabaseName = db.Attributes["DatabaseName"].Value;
							timeCompanyInfo.CompanyName = db.Attributes["CompanyName"].Value;
							timeCompanyInfoList.Add(timeCompanyInfo);
						}
					}
				}
				else
				{
					time_status = false;
				}
			}
			catch (Exception e)
			{
				// The exception is logged and then propagates to the caller.
				time_status = false;
				Trace.Write("::GetTimeCompanies exception:" + e.Message);
				Debug.ExceptionAlert(e);
				throw e;

			}

			finally
			{
				time_comp = null;
			}

			// The out list is empty whenever false is returned.
			if (!time_status)
				timeCompanyInfoList.Clear();
			
			Trace.Write("GetTimeCompanies done. Result " + (time_status ? "ok" : "fail"));
			return time_status;
		}

		private class WrappedXmlDataDocument : System.Xml.XmlDataDocument { }

	}
}
