/*
 * Sends a place query to a web map service, loads the KML reply as XML and keeps every longitude,
 * latitude, address and coordinates element it contains. seekCoords must run before getCoords,
 * which parses one indexed pair from those lists into the latitude and longitude properties; both
 * stay 0 until then.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Globalization;

namespace MapLib.Sky.Help
{
    public class GoogleGeocoder
    {
        /// <summary>
        /// seekCoords sets these lists, and they are null before its first call.
        /// </summary>
        public XmlNodeList longitudes;
        public XmlNodeList latitudes;
        public XmlNodeList addresses;
        public XmlNodeList coordinates;
        private double _latitude;
        private double _longitude;
        public double latitude
        {
            get { return _latitude; }
        }
        public double longitude
        {
            get { return _longitude; }
        }

        public GoogleGeocoder()
        {
            _latitude = 0.0;
            _longitude = 0.0;
        }
        public void getCoords(int idx)
        {
            NumberFormatInfo myNumberFormatInfo = new NumberFormatInfo();
            // A fixed "." separator keeps parsing independent of the current culture.
            myNumberFormatInfo.NumberDecimalSeparator = ".";
            // The same index is used for both lists, so it must lie in both. An index out of range
            // leaves the previous coordinates unchanged.
            if (idx >= 0 && idx < longitudes.Count && idx < latitudes.Count)
            {
                _latitude = double.Parse(latitudes[idx].InnerText, myNumberFormatInfo);
                _longitude = double.Parse(longitudes[idx].InnerText, myNumberFormatInfo);
            }
        }
        public void seekCoords(string seckKey)
        {
            Stream responseStream = null;
            // An empty key makes no request and leaves the earlier results in place.
            if (seckKey != "")
            {
                HttpWebResponse myHttpWebResponse;
                XmlDocument xDoc;
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create("http://maps.google.com/maps?output=kml&q=" + seckKey);
                myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                responseStream = myHttpWebResponse.GetResponseStream();
                StreamReader sr = new StreamReader(responseStream);
                string kml = sr.ReadToEnd();
                sr.Close();
                xDoc = new XmlDocument();
                // With no resolver, loading the reply fetches no external entities or DTDs.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(kml);
                // Each list holds the matching elements from anywhere in the document, in document
                // order.
                longitudes = xDoc.GetElementsByTagName("longitude");
                latitudes = xDoc.GetElementsByTagName("latitude");
                addresses = xDoc.GetElementsByTagName("address");
                coordinates = xDoc.GetElementsByTagName("coordinates");
            }
        }
    }
}
