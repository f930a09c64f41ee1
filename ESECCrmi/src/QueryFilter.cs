/*
 * Edits a filter document read at construction from Config.QueryFiltersXml, shaped as a
 * QueryFilters root holding Query elements keyed by an id attribute, each holding Line elements
 * keyed by a position attribute. Two cursors, a query index and a line index, point into node
 * lists that QueryNodesCount and LineNodesCount re-select, so a query must be chosen through
 * MoveFirstQuery, MoveNextQuery, MoveToQuery or AddQuery before line calls, and a line through
 * MoveFirstLine, MoveNextLine or AddLine before line property calls. All edits stay in memory
 * until Save writes the whole document back. Public methods log errors and return false or an
 * empty string.
 */
using System;
using System.Xml;
using GfiLogging;

namespace ESECCrmi
{
    public class QueryFilter
    {
        XmlDocument m_xmlDoc;
        int queryNodeIndex;
        /// <summary>
        /// Null until the first QueryNodesCount call; before that, any property or line call fails
        /// inside its catch.
        /// </summary>
        XmlNodeList queryNodes;
        int lineNodeIndex;
        XmlNodeList lineNodes;

        /// <summary>
        /// A failed load is only logged and leaves an empty document, so MoveFirstQuery then
        /// returns false and AddQuery fails for want of a QueryFilters root.
        /// </summary>
        public QueryFilter()
        {
            m_xmlDoc = new XmlDocument();
            this.Load();
        }

        private int QueryNodesCount()
        {
            queryNodes = m_xmlDoc.SelectNodes("QueryFilters/Query");
            return queryNodes.Count;
        }

        /// <summary>
        /// XmlNodeList returns null for an index out of range, so a query cursor past the end gives
        /// -1 here; MoveFirstLine then returns false and MoveNextLine always returns false.
        /// </summary>
        private int LineNodesCount()
        {
            if (queryNodes[queryNodeIndex] == null)
                return -1;

            lineNodes = queryNodes[queryNodeIndex].SelectNodes("Line");
            return lineNodes.Count;
        }


        /// <summary>
        /// Only the query cursor is reset; the line list still belongs to the previous query until
        /// MoveFirstLine runs.
        /// </summary>
        public bool MoveFirstQuery()
        {
            try
            {
                if (QueryNodesCount() > 0)
                {
                    queryNodeIndex = 0;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error moving to the first query node: {0}", ex.Message);
                return false;
            }
        }

        public bool MoveFirstLine()
        {
            try
            {
                if (LineNodesCount() > 0)
                {
                    lineNodeIndex = 0;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error moving to the first line node: {0}", ex.Message);
                return false;
            }
        }

        public bool MoveNextQuery()
        {
            try
            {
                // With two queries and the cursor at 0, the first call moves to 1 and returns
                // true, the second moves to 2 and returns false; the cursor stays past the end, so
                // property calls then return empty or false.
                if (++queryNodeIndex >= this.QueryNodesCount())
                {
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error moving to the next query node: {0}", ex.Message);
                return false;
            }
        }

        public bool MoveNextLine()
        {
            try
            {
                if (++lineNodeIndex >= this.LineNodesCount())
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error moving to the next line node: {0}", ex.Message);
                return false;
            }
        }

        public bool MoveToQuery(string queryId)
        {
            try
            {
                // The count is re-selected on every pass; ids compare as exact, case-sensitive
                // strings and the first match wins. A Query without an id attribute throws here
                // and ends the search with false.
                for (int i = 0; i < QueryNodesCount(); i++)
                {
                    if (queryNodes[i].Attributes["id"].Value == queryId)
                    {
                        queryNodeIndex = i;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error moving to query with id {0} : {1}", queryId, ex.Message);
                return false;
            }
        }

        public string GetQueryProperty(string propertyName)
        {
            try
            {
                // A missing attribute and an empty one both give an empty string, so callers
                // cannot tell them apart.
                if (queryNodes[queryNodeIndex].Attributes[propertyName] == null)
                    return "";

                return queryNodes[queryNodeIndex].Attributes[propertyName].Value;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error getting query property {0}: {1}", propertyName, ex.Message);
                return "";
            }
        }

        public string GetLineProperty(string propertyName)
        {
            try
            {
                // Reads from the line list as last selected, which may belong to an earlier query
                // if the query cursor has moved since.
                if (lineNodes[lineNodeIndex].Attributes[propertyName] == null)
                    return "";

                return lineNodes[lineNodeIndex].Attributes[propertyName].Value;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error getting line property {0}: {1}", propertyName, ex.Message);
                return "";
            }
        }

        public bool SetQueryProperty(string propertyName, string propertyValue)
        {
            try
            {
                if (queryNodes[queryNodeIndex] == null)
                    return false;

                // The attribute is created when absent, so setting a new name adds it to the query
                // element.
                XmlAttribute attr = queryNodes[queryNodeIndex].Attributes[propertyName];

                if (attr == null)
                {
                    attr = m_xmlDoc.CreateAttribute(propertyName);

                    queryNodes[queryNodeIndex].Attributes.Append(attr);
                }

                attr.Value = propertyValue;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error setting property for the current query node: " + ex.Message);
                return false;
            }
        }

        public bool SetLineProperty(string propertyName, string propertyValue)
        {
            try
            {
                // The check covers nulls from out-of-range indexes only; a null lineNodes list
                // throws and ends in the catch.
                if (queryNodes[queryNodeIndex] == null || lineNodes[lineNodeIndex] == null)
                    return false;

                XmlAttribute attr = lineNodes[lineNodeIndex].Attributes[propertyName];
                if (attr == null)
                {
                    attr = m_xmlDoc.CreateAttribute(propertyName);

                    lineNodes[lineNodeIndex].Attributes.Append(attr);
                }

                attr.Value = propertyValue;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error setting property for the current line node: " + ex.Message);
                return false;
            }
        }

        public bool AddQuery(string queryId)
        {
            try
            {
                // An existing id is refused, so ids added through this method stay unique; the
                // check matches the value exactly.
                XmlNode xNode = m_xmlDoc.SelectSingleNode("QueryFilters/Query[@id=\"" + queryId + "\"]");

                if (xNode != null)
                {
                    GFILog.LogInfo("Query with id {0} already exists!", queryId);
                    return false;
                }

                XmlElement xElm = m_xmlDoc.CreateElement("Query");

                XmlAttribute xAt = m_xmlDoc.CreateAttribute("id");
                xAt.Value = queryId;

                xElm.Attributes.Append(xAt);

                m_xmlDoc.SelectSingleNode("QueryFilters").AppendChild(xElm);

                // The new element is appended last and the list is selected in document order, so
                // with three queries the cursor becomes 3, the new one. The line cursor is left
                // unchanged.
                queryNodeIndex = QueryNodesCount() - 1;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error adding query with id {0}: " + ex.Message, queryId);
                return false;
            }
        }

        public bool AddLine(string position)
        {
            try
            {
                XmlNode xNode = queryNodes[queryNodeIndex];

                if (xNode == null)
                {
                    GFILog.LogError("No current query node!");
                    return false;
                }

                // Positions compare as strings, so "1" and "01" count as different lines.
                xNode = xNode.SelectSingleNode("Line[@position=\"" + position + "\"]");

                if (xNode != null)
                {
                    GFILog.LogInfo("Line node on position {0} belonging to the current query node already exists.", position);
                    return false;
                }

                XmlElement xElm = m_xmlDoc.CreateElement("Line");

                XmlAttribute xAt = m_xmlDoc.CreateAttribute("position");
                xAt.Value = position;

                xElm.Attributes.Append(xAt);

                queryNodes[queryNodeIndex].AppendChild(xElm);

                // Re-selecting lines here makes lineNodes belong to the current query and puts the
                // line cursor on the new, last line.
                lineNodeIndex = LineNodesCount() - 1;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error adding line with position {0} to the current query: " + ex.Message, position);
                return false;
            }
        }

        public bool RemoveQuery(string queryId)
        {
            try
            {
                XmlNode xNode = m_xmlDoc.SelectSingleNode("QueryFilters/Query[@id=\"" + queryId + "\"]");

                if (xNode == null)

                {
                    GFILog.LogInfo("Query with id {0} does not exists!", queryId);
                    return false;
                }

                // The query cursor is not adjusted, so once the list is re-selected the same index
                // names the next query or none; with the cursor at 1 on b in a, b, c, removing a
                // leaves index 1 on c.
                xNode.ParentNode.RemoveChild(xNode);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error removing query with id {0}: " + ex.Message, queryId);
                return false;
            }
        }

        public bool RemoveLine(string position)
        {
            try
            {
                // Only lines of the current query are searched, so a line with this position under
                // another query is untouched.
                XmlNode xNode = queryNodes[queryNodeIndex].SelectSingleNode("Line[@position=\"" + position + "\"]");

                if (xNode == null)
                {
                    GFILog.LogInfo("Line in position {0} in the current query does not exist!", position);
                    return false;
                }

                xNode.ParentNode.RemoveChild(xNode);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error removing line with position {0} in current query: " + ex.Message, position);
                return false;
            }
        }
        
        private bool Load()
        {
            try
            {
                m_xmlDoc.Load(Config.QueryFiltersXml);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error loading xml: " + ex.Message);
                return false;
            }
        }

        public bool Save()
        {
            try
            {
                // Overwrites the file with the whole in-memory document, including every Add,
                // Remove and Set since construction.
                m_xmlDoc.Save(Config.QueryFiltersXml);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error saving xml: " + ex.Message);
                return false;
            }
        }
    }
}
