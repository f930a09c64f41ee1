/*
 * Walks a three-level XML tree through cursor-style methods: Field elements under the QueryBuilder
 * root, their Operator children, and the Value children of each operator. Callers step with
 * MoveFirstField/MoveNextField, then MoveFirstOperator/MoveNextOperator for the current field,
 * then MoveFirstValue/MoveNextValue for the current operator. At each level they read attributes
 * with the matching Get...Property method. Each level keeps a node list and an index, and every
 * move selects its list again from the current parent. So after a higher cursor moves, the lower
 * levels need MoveFirst before their lists match. Errors are logged and reported as false or an
 * empty string.
 */
using System;
using System.Xml;

using GfiLogging;


namespace ESECCrmi
{
  public class QueryBuilder
  {
    private XmlDocument m_xmlDoc;
    /// <summary>
    /// Index into fieldNodes; it starts at 0 and is left one past the end when MoveNextField
    /// returns false.
    /// </summary>
    private int fieldNodesIndex;
    private XmlNodeList fieldNodes;
    private int operatorNodesIndex;
    private XmlNodeList operatorNodes;
    private int valueNodesIndex;
    private XmlNodeList valueNodes;

    public QueryBuilder()
    {
      m_xmlDoc = new XmlDocument();
      Load();
    }

    /// <summary>
    /// Selects every Field under the root again and refreshes fieldNodes, which the other field
    /// methods index.
    /// </summary>
    private int FieldNodesCount()
    {
      fieldNodes = m_xmlDoc.SelectNodes("QueryBuilder/Field");
      return fieldNodes.Count;
    }

    /// <summary>
    /// An index past the end makes the XmlNodeList indexer return null, giving -1. If no field move
    /// has run yet, fieldNodes is null; the resulting throw is caught by the calling Move method,
    /// which returns false.
    /// </summary>
    private int OperatorNodesCount()
    {
      if (fieldNodes[fieldNodesIndex] == null)
        return -1;

      operatorNodes = fieldNodes[fieldNodesIndex].SelectNodes("Operator");
      return operatorNodes.Count;
    }

    /// <summary>
    /// Guards both upper cursors the same way, then selects the Value children of the current
    /// operator again.
    /// </summary>
    private int ValueNodesCount()
    {
      if ((fieldNodes[fieldNodesIndex] == null) || (operatorNodes[operatorNodesIndex] == null))
        return -1;

      valueNodes = operatorNodes[operatorNodesIndex].SelectNodes("Value");
      return valueNodes.Count;
    }

    public bool MoveFirstField()
    {
      try
      {
        if (FieldNodesCount() > 0)
        {
          fieldNodesIndex = 0;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the first field node: {0}", ex.Message);
        return false;
      }
    }

    public bool MoveNextField()
    {
      try
      {
        // The index advances before the check. For example, with 3 fields an index of 2 becomes 3,
        // 3 >= 3, and false is returned. The index stays past the end, so a later GetFieldProperty
        // logs an error and returns an empty string.
        if (++fieldNodesIndex >= FieldNodesCount())
          return false;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the next field node: {0}", ex.Message);
        return false;
      }
    }

    public string GetFieldProperty(string propertyName)
    {
      try
      {
        // A missing attribute gives the same empty string as a failure, so an absent attribute and
        // an error look alike to the caller.
        if (fieldNodes[fieldNodesIndex].Attributes[propertyName] == null)
          return "";

        return fieldNodes[fieldNodesIndex].Attributes[propertyName].Value;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting field property {0}: {1}", propertyName, ex.Message);
        return "";
      }
    }

    public bool MoveFirstOperator()
    {
      try
      {
        if (OperatorNodesCount() > 0)
        {
          operatorNodesIndex = 0;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the first operator node: {0}", ex.Message);
        return false;
      }
    }

    public bool MoveNextOperator()
    {
      try
      {
        // Uses the same advance-then-check as MoveNextField, bounded by the current field's
        // operator count.
        if (++operatorNodesIndex >= OperatorNodesCount())
          return false;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the next operator node: {0}", ex.Message);
        return false;
      }
    }

    public string GetOperatorProperty(string propertyName)
    {
      try
      {
        if (operatorNodes[operatorNodesIndex].Attributes[propertyName] == null)
          return "";

        return operatorNodes[operatorNodesIndex].Attributes[propertyName].Value;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting operator property {0}: {1}", propertyName, ex.Message);
        return "";
      }
    }

    public bool MoveFirstValue()
    {
      try
      {
        if (ValueNodesCount() > 0)
        {
          valueNodesIndex = 0;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the first value node: {0}", ex.Message);
        return false;
      }
    }

    public bool MoveNextValue()
    {
      try
      {
        // Uses the same advance-then-check, bounded by the current operator's value count.
        if (++valueNodesIndex >= ValueNodesCount())
          return false;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the next value node: {0}", ex.Message);
        return false;
      }
    }

    public string GetValueProperty(string propertyName)
    {
      try
      {
        if (valueNodes[valueNodesIndex].Attributes[propertyName] == null)
          return "";

        return valueNodes[valueNodesIndex].Attributes[propertyName].Value;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting value property {0}: {1}", propertyName, ex.Message);
        return "";
      }
    }

    //************************************************
    // XML HANDLERS - LOAD
    //************************************************
    private bool Load()
    {
      try
      {
        // Called only from the constructor, which ignores the result, so a failed load shows only
        // in the log.
        m_xmlDoc.Load(Config.QueryBuilderXml);
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error loading xml: " + ex.Message);
        return false;
      }
    }
  }
}
