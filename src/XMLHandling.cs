/*
 * Looks up an event's texts in an XML file and translates them through a file-based resource set.
 * InitXMLHandling must run first: it loads the XML document and builds the translating resource
 * manager. GetEventTexts then finds the Event element whose code attribute matches and fills the
 * entry's signal name, status text and custom info. CleanXMLHandling releases the resources and
 * empties the document, so InitXMLHandling has to run again before new lookups.
 */
using System;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using System.Xml.XPath;
using System.Resources;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.IO;
using System.Reflection;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.FI.EventDispatcher
{
    public class XMLHandling
    {
        #region Private
        //For texts and logging
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("EventDispatcher.Dyn_XMLHandling",
                                                                                    System.Reflection.Assembly.GetExecutingAssembly());

        private ResourceManager resManager;
        private System.Xml.XmlDocument XDoc;
        private System.Xml.XPath.XPathNavigator XMLNavigator;

        private string XMLPath = "";
        private string ResourcePath = "";

        #endregion
        #region Constructor

        public XMLHandling()
        {
            XDoc = new System.Xml.XmlDocument();
            // With no resolver, Load does not fetch external resources referenced by the XML file.
            XDoc.XmlResolver = null;
            XMLNavigator = XDoc.CreateNavigator(); 

        }
        #endregion

        #region Public Methods
        public bool GetEventTexts(ref PCMEventListEntry ev, string eventCode)
        {

            //string for XPath look up
            string signalQuery = "//Event[@code='" + eventCode + "']/SignalName";
            string statusQuery = "//Event[@code='" + eventCode + "']/StatusText";
            string customQuery = "//Event[@code='" + eventCode + "']/CustomInfo";

            XmlNode node = null;

            try
            {
                string localeString = "";

                node = XDoc.SelectSingleNode(signalQuery);
                // A missing node leaves that field of ev unchanged.
                if (node != null)
                {
                    // The node text is a resource key; GetString returns null when no entry
                    // exists, and the raw key is then used instead.
                    if ((localeString = resManager.GetString(node.InnerText)) != null)
                        ev.SignalName = localeString;
                    else
                    {
                        new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + node.InnerText, Category.Informational);
                        //Set to the code from the xml
                        ev.SignalName = node.InnerText;
                    }
                }
                node = XDoc.SelectSingleNode(statusQuery);
                if (node != null)
                {
                    if ((localeString = resManager.GetString(node.InnerText)) != null)
                        ev.StatusText = localeString;
                    else
                        //Set to the code from the xml
                        ev.StatusText = node.InnerText;
                }
                node = XDoc.SelectSingleNode(customQuery);
                if (node != null)
                {
                    // Unlike the other two fields, custom info without a translation becomes an
                    // empty string.
                    if ((localeString = resManager.GetString(node.InnerText)) != null)
                        ev.CustomInfoText = localeString;
                    else
                        ev.CustomInfoText = "";
                }

            }
            catch (XPathException xe)
            {
                // Only XPathException is caught; fields already set on ev stay set when false is
                // returned.
                new PCMToolException(xe);
                return false;
            }
            return true;
        }


        public void InitXMLHandling(string xmlPath,string resPath)
        {
            XMLPath = xmlPath;
            ResourcePath = resPath;

            try
            {
                // Both steps share one try, so if Load throws, resManager is not created and the
                // caller only gets an informational message.
                XDoc.Load(xmlPath);
                // For "res/Texts.resources" the base name is "Texts" and the directory "res"; null
                // selects the default ResourceSet type.
                resManager = ResourceManager.CreateFileBasedResourceManager(Path.GetFileNameWithoutExtension(resPath),
                                                                                Path.GetDirectoryName(resPath),
                                                                                null);
            }

            catch (Exception e)
            {
                new PCMToolMessage(resourceManager.GetString("initFailed") + ": " + e.Message, Category.Informational);
            }

        }

        public void CleanXMLHandling()
        {
            if (resManager != null)
                resManager.ReleaseAllResources();
            resManager = null ;
            // After RemoveAll the queries match nothing, so GetEventTexts leaves ev unchanged
            // until the document is loaded again.
            XDoc.RemoveAll();
            XMLNavigator = null;
            XMLPath = null;
            ResourcePath = null;
        }
        #endregion
    }
}
