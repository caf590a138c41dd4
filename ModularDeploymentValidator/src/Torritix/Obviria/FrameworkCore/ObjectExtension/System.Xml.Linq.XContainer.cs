using System;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
  #region Class System_Xml_Linq_XContainer
  ///<summary>
  ///Class extends System.Xml.Linq.XContainer with extension methods
  ///</summary>
  public static class System_Xml_Linq_XContainer
  {
    #region Method GetOrAdd
    ///<summary>
    ///Gets if present or adds a new node with the specified XName
    ///</summary>
    ///<param name="obj">System.Xml.Linq.XContainer object</param>
    ///<param name="name">System.Xml.Linq.XName of the node to get or add</param>
    ///<returns>System.Xml.Linq.XElement object</returns>
    public static XElement GetOrAdd(this XContainer obj, XName name)
    {
      // Element returns the first child with this name, so when several exist only the first is
      // returned and no new one is added.
      XElement objElement = obj.Element(name);
      if (objElement == null)
      {
        // The new element is appended as the last child and returned, so callers can chain further
        // edits onto it.
        obj.Add(objElement = new XElement(name));
      }
      return objElement;
    }
    #endregion
    #region Method AddOrUpdate
    ///<summary>
    ///Replaces the child nodes of this XContainer node with a single XText node containing the specified string value.
    ///</summary>
    ///<param name="obj">System.Xml.Linq.XContainer object</param>
    ///<param name="nodeName">The System.Xml.Linq.XName of the new XElement to be created.</param>
    ///<param name="keyName">The System.Xml.Linq.XName of the new XAttribute as key.</param>
    ///<param name="keyValue">The string value as key of the new XAttribute as key.</param>
    ///<param name="valueName">The System.Xml.Linq.XName of the new XAttribute to be created.</param>
    ///<param name="valueValue">The string value of the new XAttribute to be created.</param>
    ///<returns>System.Xml.Linq.XElement object.</returns>
    public static XElement AddOrUpdate(this XContainer obj, XName nodeName, XName keyName, string keyValue, XName valueName, string valueValue)
    {
      // SingleOrDefault throws when two or more children share the same key value, so keys must
      // stay unique among siblings. A child with no key attribute matches only a null keyValue.
      XElement objElement = obj.Elements(nodeName).SingleOrDefault(e => (string)e.Attribute(keyName) == keyValue);
      if (objElement == null)
      {
        // Key and value attributes are created together, so a new node always carries both.
        obj.Add(objElement = new XElement(nodeName,
          new XAttribute(keyName, keyValue),
          new XAttribute(valueName, valueValue)));
      }
      else
      {
        // Only the value attribute is set; the key attribute and any other attributes or content
        // are left as they are.
        objElement.SetAttributeValue(valueName, valueValue);
      }
      return objElement;
    }
    #endregion
  }
  #endregion
}
