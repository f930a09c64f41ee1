// Stand-in for the management console's framework (LandetroAppFramework): the framework object
// that hosts the pages and passes requests between them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace LandetroAppFramework
{
    public class AppFramework
    {
        private readonly Dictionary<string, PageControl> pages = new Dictionary<string, PageControl>();

        /// <summary>Hosts the page under the id; the page learns its id and its framework.</summary>
        public void AddPage(string pageId, PageControl page)
        {
            page.ID = pageId;
            page.Framework = this;
            this.pages[pageId] = page;
        }

        /// <summary>
        /// Hands the request to the hosted page with that id (its OnRequest answers), or to
        /// RequestToOtherPage when no such page is hosted here.
        /// </summary>
        public object SendRequest(string senderId, string pageId, string method, bool wait, params object[] list)
        {
            PageControl page;
            if (this.pages.TryGetValue(pageId, out page))
                return page.OnRequest(senderId, method, list);
            return this.RequestToOtherPage(senderId, pageId, method, wait, list);
        }

        /// <summary>A request for a page this console does not host: written to standard output.</summary>
        protected virtual object RequestToOtherPage(string senderId, string pageId, string method, bool wait, object[] list)
        {
            Console.WriteLine("Request from {0} to {1}: {2}({3})", senderId, pageId, method, Describe(list));
            return null;
        }

        /// <summary>The arguments as text; a list shows its items, e.g. "[a, b]".</summary>
        public static string Describe(object[] list)
        {
            List<string> parts = new List<string>();
            foreach (object item in list)
            {
                if (item is IEnumerable && !(item is string))
                {
                    List<string> items = new List<string>();
                    foreach (object inner in (IEnumerable)item)
                        items.Add(Convert.ToString(inner));
                    parts.Add("[" + string.Join(", ", items.ToArray()) + "]");
                }
                else
                    parts.Add(Convert.ToString(item));
            }
            return string.Join(", ", parts.ToArray());
        }
    }
}
