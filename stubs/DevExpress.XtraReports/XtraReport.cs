// Stand-in for DevExpress XtraReports (DevExpress.XtraReports.UI.XtraReport), a third-party report
// renderer that can't be had here. Only the members ElmeRia calls: a report is loaded from its XML
// layout (.repx), is given its data and builds its document. Nothing is drawn: the stand-in keeps
// the layout and the data, and a layout that is not XML fails to load as it does in the renderer.
using System.IO;
using System.Xml;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private XmlDocument Layout;

        public object DataSource { get; set; }

        /// <summary>Loads a report from the layout in the stream (the layout's saved state is not kept apart).</summary>
        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            XtraReport report = new XtraReport { Layout = new XmlDocument { XmlResolver = null } };
            report.Layout.Load(stream);
            return report;
        }

        /// <summary>Builds the report's pages; the stand-in draws none.</summary>
        public void CreateDocument()
        {
        }
    }
}
