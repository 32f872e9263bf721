/*
 * Maps XML whose root ConnectionStrings holds repeated ConnectionStrings elements, each with a
 * name attribute and its initialization text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppTrackerCallerIDService.DataTypes
{
  [XmlRoot("ConnectionStrings")]
  public class ConnectionStrings
  {
    [XmlElement("ConnectionStrings")]
    public List<ConnectionString> Strings;
  }

  public class ConnectionString
  {
    [XmlAttribute("name")]
    public string Name;

    [XmlText]
    public string InitializeString;
  }
}
