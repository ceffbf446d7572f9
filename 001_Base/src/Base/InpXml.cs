using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace Base
{
    public class InpXml
    {
        XmlDocument doc;
        public static string InpRootName { get { return ("InpCollection"); } }
        public static string InpElementName { get { return ("inp"); } }

        /// <summary>
        /// гл эл
        /// </summary>
        XmlElement root { get { return (doc == null ? null : doc.DocumentElement); } }
        void setRoot(XmlElement elem)
        {
            // Only attaches the element when the document has no root yet, since XmlDocument
            // allows a single document element.
            if (root == null)
                if (doc != null)
                    doc.AppendChild(elem);
        }
        /// <summary>
        /// id
        /// </summary>
        public string ID
        {
            get
            {
                var d = root;
                if (d == null)
                    return (null);
                return (d.GetAttribute("id"));
            }
            set
            {
                var d = root;
                if (d == null)
                    return;

                d.SetAttribute("id", value);
            }
        }
        /// <summary>
        /// A missing or unparsable attribute reads as false.
        /// </summary>
        public bool IsSync { get { return (bool.TryParse(root?.GetAttribute("IsSync"),out var res)? res:false); } set { root?.SetAttribute("IsSync", value.ToString()); } }
        /// <summary>
        /// путь сохранения
        /// </summary>
        public string savePath { get; set; }

        public string Caption
        {
            get
            {
                var d = root;
                if (d == null)
                    return (null);
                return (d.GetAttribute("caption"));
            }
            set
            {
                var d = root;
                if (d == null)
                    return;
                d.SetAttribute("caption", value);
            }
        }
        /// <summary>
        /// задан ли InpXml
        /// </summary>
        public bool IsOk { get; set; }
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="file">полный путь к isx-файлу</param>
        /// <param name="isnew">создается новый файл, иначе - из существующего загружаются данные</param>
        public InpXml(string file, bool isnew)
        {
            savePath = file;
            // When creation or loading fails, IsOk stays false and the caller has to check it.
            if (isnew)
                try
                {
                    doc = new XmlDocument();
                    setRoot(doc.CreateElement(InpRootName));

                    Caption = "<новая папка>";
                    // A random file name without its extension serves as a short unique id for a
                    // new list.
                    ID = AppUtilities.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                    IsOk = true;
                }
                catch { }

            else
            {
                if (!Load())
                    return;
                IsOk = true;
            }
        }
        /// <summary>
        /// загрузка Inp
        /// </summary>
        /// <returns>загрузились ли данные</returns>
        public bool Load()
        {
            try
            {
                doc = new XmlDocument();
                // A failed load leaves doc as an empty document with no root, so root then returns
                // null.
                doc.Load(savePath);
            }
            catch { return (false); }
            return (true);
        }
        /// <summary>
        /// метод сохранения данных в файл
        /// </summary>
        public void Save()
        {
            try
            {
                var d = doc;
                if (d == null)
                    return;

                d.Save(savePath);
            }
            catch { }
        }

        public XmlElement addInp(string inp, bool canreload, int idx = -1)
        /// <summary>
        /// добавляет элемент Inp
        /// </summary>
        /// <param name="inp">заполнение</param>
        /// <param name="canreload">необходим ли сброс XML</param>
        /// <param name="idx">индекс вставки</param>
        /// <returns>вставленный узел (или его копия в другом документе)</returns>
        {
            return (addInpList(new List<string>() { inp }, canreload, idx));
        }

        /// <summary>
        /// Appends without the duplicate check and without saving.
        /// </summary>
        public void addinp(string inp)
        {
            var inpnod = doc?.CreateElement(InpElementName);
            if (inpnod == null)
                return;
            inpnod.InnerText = inp;
            root.AppendChild(inpnod);
        }

        /// <summary>
        /// Adds each entry whose full key is not already present, compared case-insensitively. idx
        /// -1 appends, idx &gt;= 0 inserts every entry before the node at that index, and idx -2
        /// skips the duplicate check and prepends the batch in its given order. Despite the doc
        /// comment, it returns the first node inserted, or null when nothing was added.
        /// </summary>
        public XmlElement addInpList(IEnumerable<string> inpList, bool canreload, int idx = -1)
        /// <summary>
        /// добавляет элементы Inp
        /// </summary>
        /// <param name="inpList">список заполнений</param>
        /// <param name="canreload">необходим ли сброс XML</param>
        /// <param name="idx">индекс вставки</param>
        /// <returns>последний вставленный узел (или его копия в другом документе)</returns>
        {
            if (inpList == null)
                return (null);
            XmlElement res = null;

            List<string> exi = null;
            // With idx -2 the duplicate list stays null, so both checks against it must stay
            // behind the same condition.
            if (idx != -2)
                exi = getContent(canreload).Select((a) => { return (RecordBase.getFullKey(a)); }).ToList();
            int n = 0;
            foreach (var inp in inpList)
            {
                XmlElement newNode;
                if (idx != -2)
                {
                    string key = RecordBase.getFullKey(inp);
                    // The keys already present are collected once, before the loop, so duplicates
                    // inside inpList itself are all inserted.
                    if (exi.Contains(key, StringComparer.OrdinalIgnoreCase))
                        continue;
                }
                newNode = doc?.CreateElement(InpElementName);

                if (newNode != null)
                {
                    newNode.InnerText = inp;
                    if (idx >= 0)
                        root.InsertBefore(newNode, root.ChildNodes[idx] as XmlElement);
                    else if (idx == -2)
                        root.InsertBefore(newNode, root.ChildNodes[n++] as XmlElement);
                    else
                        root.AppendChild(newNode);

                    if (res == null)
                        res = newNode;
                }
            }
            // Saving and then loading again replaces doc, so the returned node belongs to the old
            // document and not to the reloaded one.
            if (canreload)
            {
                Save();
                Load();
            }
            return (res);
        }
        /// <summary>
        /// Gets the content of the XML.
        /// </summary>
        /// <param name="canreload">if set to <c>true</c> [canreload].</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> getContent(bool canreload)
        {
            // Returns an empty list when a requested reload fails, and whatever it has read so far
            // when a child has no content to give.
            List<string> res = new List<string>();
            if (canreload)
                if (!Load())
                    return (res);
            try
            {
                foreach (XmlNode nod in root.ChildNodes)
                    res.Add(nod.InnerText);
            }
            catch { }
            return (res);
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <returns>IEnumerable&lt;XmlNode&gt;.</returns>
        public IEnumerable<XmlNode> getNodes()
        {
            foreach (XmlNode nod in root.ChildNodes)
                yield return (nod);
        }
        /// <summary>
        /// Removes the nodes.
        /// </summary>
        /// <param name="list">The list.</param>
        public void removeNodes(IEnumerable<XmlNode> list)
        {
            foreach (var nod in list)
                root.RemoveChild(nod);
        }
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Making the root empty drops every child node and keeps the root attributes such as id
            // and caption.
            root.IsEmpty = true;
        }
        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        /// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
        public bool IsEmpty
        {
            get { return (root.ChildNodes.Count == 0); }
        }
        /// <summary>
        /// Gets the books count.
        /// </summary>
        public int booksCount
        {
            get { return (root.ChildNodes.Count); }
        }
        /// <summary>
        /// Removes the records.
        /// </summary>
        /// <param name="keys">The keys.</param>
        public void removeRecords(List<string> keys)
        {
            List<XmlElement> nods = new List<XmlElement>();
            // Only removes an element when it is a direct child of the root whose full key matches
            // one in keys, ignoring case. The matches are gathered first and removed afterwards,
            // because removing a node while iterating ChildNodes would skip siblings.
            foreach (XmlElement nod in root.ChildNodes)
            {
                var inp = nod.InnerText;
                if (inp != null)
                {
                    string key = RecordBase.getFullKey(inp);
                    if (keys.Contains(key, StringComparer.OrdinalIgnoreCase))
                        nods.Add(nod);
                }
            }
            foreach (var nod in nods)
                nod.ParentNode.RemoveChild(nod);
            // The removal is written to disk straight away, unlike removeNodes and Clear.
            Save();
        }
        /// <summary>
        /// Removes the self.
        /// </summary>
        /// <returns>bool.</returns>
        public bool RemoveSelf()
        {
            try
            {
                System.IO.File.Delete(savePath);
            }
            catch
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Writes a new file holding the root attributes and copies of the given elements in list
        /// order, then reloads it. If building or saving fails, the file and the loaded document
        /// stay as they were.
        /// </summary>
        internal void replaceXml(List<XmlElement> lst)
        {
            try
            {
                XmlDocument newdoc = new XmlDocument();
                newdoc.AppendChild(newdoc.CreateElement(InpRootName));
                foreach (var att in root.Attributes)
                {
                    var new_att = newdoc.CreateAttribute(((XmlAttribute)att).Name);
                    new_att.InnerXml = ((XmlAttribute)att).InnerXml;
                    newdoc.DocumentElement.Attributes.Append(new_att);
                }
                foreach (var nod in lst)
                {
                    var newnod = newdoc.CreateElement(InpElementName);
                    // These elements come from another document, so their content and attributes
                    // are rebuilt in newdoc rather than appended directly. The lines hold '\u0004',
                    // which XML takes only as a character reference, so they go in as text.
                    newnod.InnerText = nod.InnerText;
                    foreach (var att in nod.Attributes)
                    {
                        var new_att = newdoc.CreateAttribute(((XmlAttribute)att).Name);
                        new_att.InnerXml = ((XmlAttribute)att).InnerXml;
                        newnod.Attributes.Append(new_att);
                    }
                    newdoc.DocumentElement.AppendChild(newnod);
                }
                newdoc.Save(savePath);
            }
            catch
            {
                return;
            }
            Load();
        }
    }
}
