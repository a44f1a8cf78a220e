/*
 * Holds one XmlDocument and drives it through myXmlMan commands: Open loads a file and keeps its
 * path for Save, OpenText parses a string, and Search2 keeps the nodes an XPath selects. myXmlList
 * then returns the inner text of each kept node. Errors are shown through akUtils rather than
 * thrown.
 */
using System;
using System.Collections;
using System.Xml;
using ak;

namespace ak
{
	public enum akXmlCmd { Open, OpenText, Save, Search, Search2 }

	public class akXml
	{
		private akUtils m_utils = new akUtils();
		private string m_xmlfile;
		XmlDocument m_xdoc1 = new XmlDocument();
		private XmlNodeList m_xlist1;
		public akXml()
		{
		}
		public string xmlfile {
			set { m_xmlfile = value; }
			get { return m_xmlfile; }
		}
		/// <summary>
		/// For example, after Search2 with "item" on
		/// &lt;list&gt;&lt;item&gt;a&lt;/item&gt;&lt;item&gt;b&lt;/item&gt;&lt;/list&gt;, this
		/// returns "a" and "b"; before any Search2 it returns an empty list.
		/// </summary>
		public ArrayList myXmlList()
		{
			ArrayList list1 = new ArrayList();
			try {
				if(m_xlist1 != null){
					list1.Clear();
					foreach(XmlNode xn1 in m_xlist1){
						list1.Add(xn1.InnerText);
					}
				}
			} catch (Exception ex) {
				m_utils.myException(0,0,ex.Message,"myXmlList");
			}
			return list1;
		}
		public void myXmlMan(akXmlCmd cmd1, string str1)
		{
			try {
				switch (cmd1) {
					case akXmlCmd.Open:
						m_xmlfile = str1;
						m_xdoc1.Load(m_xmlfile);
						break;
					case akXmlCmd.OpenText:
						m_xdoc1.LoadXml(str1);
						break;
					// Save writes to the path last set by Open or xmlfile; OpenText does not
					// change that path.
					case akXmlCmd.Save:
						if(m_xdoc1 != null){
							m_xdoc1.Save(m_xmlfile);
						}
						break;
					case akXmlCmd.Search:
						m_xdoc1.SelectSingleNode(str1);
						break;
					case akXmlCmd.Search2:
						// Search2 evaluates the XPath relative to the root element, and it throws
						// into the handler below if no document is loaded; a failed search leaves the
						// list empty.
						m_xlist1 = null;
						m_xlist1 = m_xdoc1.DocumentElement.SelectNodes(str1);

						break;

				}
			}
			catch (Exception ex) {
				m_utils.myException(0,0,ex.Message,"myXmlMan." + cmd1);
			}
		}
	}
}
