/*
 * Stand-in for SharePoint's client library (CSOM): a site with one web, its lists and their items,
 * kept in memory. ListCollection.Add and List.AddItem are this stand-in's own way to set a site up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class Site
    {
        public Site(ClientContext context)
        {
            RootWeb = new Web(context);
        }

        public Web RootWeb { get; private set; }

        /// <summary>
        /// Throws at once, unlike CSOM, where an unknown web fails only at ExecuteQuery.
        /// </summary>
        public Web OpenWebById(Guid webId)
        {
            if (webId != RootWeb.Id)
            {
                throw new ArgumentException("The web " + webId + " does not exist in this site.");
            }
            return RootWeb;
        }
    }

    public class Web
    {
        public Web(ClientContext context)
        {
            Id = Guid.NewGuid();
            Fields = new FieldCollection();
            Lists = new ListCollection(context);
        }

        public Guid Id { get; private set; }
        public FieldCollection Fields { get; private set; }
        public ListCollection Lists { get; private set; }
    }

    public class ListCollection
    {
        private readonly ClientContext m_Context;
        private readonly List<List> m_Lists = new List<List>();

        public ListCollection(ClientContext context)
        {
            m_Context = context;
        }

        public List Add(string title)
        {
            List list = new List(m_Context, title);
            m_Lists.Add(list);
            return list;
        }

        /// <summary>
        /// Throws at once, unlike CSOM, where an unknown title fails only at ExecuteQuery.
        /// </summary>
        public List GetByTitle(string title)
        {
            List list = m_Lists.FirstOrDefault(l => l.Title == title);
            if (list == null)
            {
                throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + m_Context.Url + "'.");
            }
            return list;
        }
    }

    public class List
    {
        private readonly List<ListItem> m_Items = new List<ListItem>();

        public List(ClientContext context, string title)
        {
            Context = context;
            Title = title;
            Fields = new FieldCollection();
            foreach (string name in new[] { "Title", "FileRef", "Modified", "Editor" })
            {
                Fields.Add(new Field { InternalName = name, StaticName = name, Title = name });
            }
        }

        public ClientContext Context { get; private set; }
        public string Title { get; private set; }
        public FieldCollection Fields { get; private set; }

        /// <summary>
        /// Adds an item for the file at fileRef, a path that starts with the list's title.
        /// </summary>
        public ListItem AddItem(string fileRef)
        {
            ListItem item = new ListItem(this, fileRef);
            m_Items.Add(item);
            return item;
        }

        /// <summary>
        /// The query is ignored and every item is returned, unlike CSOM, which filters by the
        /// query's view XML.
        /// </summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(m_Items.ToList());
        }

        public void Update()
        {
        }
    }

    public class CamlQuery
    {
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery();
        }
    }

    public class ListItemCollectionPosition
    {
    }

    public class ListItemCollection : IEnumerable<ListItem>
    {
        private readonly List<ListItem> m_Items;

        public ListItemCollection(List<ListItem> items)
        {
            m_Items = items;
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
